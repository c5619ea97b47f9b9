/*
 * Builds an RFC 6455 protocol from the raw handshake text and keeps it only if the version the
 * request asks for is one the server lists.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using SymeVan.Core.LansaRen.Protocol.Interface;
using SymeVan.Core.Utility.Protocol;

namespace SymeVan.Core.LansaRen.Helpers.Factories
{
    [Export(typeof(ILansaRenProtocolFactory))]
    public class LansaRenProtocolFactory : ILansaRenProtocolFactory
    {
        public IEnumerable<ILansaRenProtocol> Protocols
        {
            // A new array on every read, holding one protocol built from empty text only so that
            // its Version can be read.
            get { return new ILansaRenProtocol[] { new Rfc6455Protocol(string.Empty, new List<string>()) }; }
        }

        public ILansaRenProtocol GetLansaRenProtocol(byte[] buffer, int read, string location, IList<string> origin)
        {
            // Decodes only the first read bytes as UTF-8. For example, a request with
            // sec-websocket-version 13 keeps the protocol when a listed Version prints as "13".
            var protocol = new Rfc6455Protocol(Encoding.UTF8.GetString(buffer, 0, read), origin);
            string version;
            // Only a request asking for a version this server speaks gets a protocol.
            return protocol.Fields.TryGetValue("sec-websocket-version", out version) && this.Protocols.Any(p => p.Version.ToString() == version) ? protocol : null;
        }
    }
}

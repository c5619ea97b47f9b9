/*
 * Handles internal connections. A handshake matches when its UTF-8 text contains the fixed
 * HostResponse string, read as a regular expression. The handshake always succeeds and sets that
 * same string as the Response. Heartbeats are disabled, and NewInstance gives the base Resolve a
 * fresh instance for each connection.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using SymeVan.Core.Common.Protocol;
using SymeVan.Core.Utility.Protocol.FrameBuilders;

namespace SymeVan.Protocol
{
    public class LansaRenInternalProtocol: LansaRenProtocol, ILansaRenInternalProtocol
    {
        public override string HostResponse {get { return "f15ea300-0e56-4114-9bd2-8ca77bd80b7a";}}

        public override async Task<bool> Match(IList<byte> handshake)
        {
            return Regex.Match(Encoding.UTF8.GetString(handshake.ToArray()), HostResponse, RegexOptions.Multiline).Success;
        }

        public override async Task<bool> DoHandshake()
        {
            this.Response = HostResponse;
            return true;
        }

        public override bool CanDoHeartbeat()
        {
            return false;
        }

        public override ILansaRenProtocol NewInstance()
        {
            return new LansaRenInternalProtocol();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using SymeVan.Core.LansaRen.Interface;
using SymeVan.Core.LansaRen.Protocol.Interface;

namespace SymeVan.Core.Utility.Protocol
{
    /// <summary>
    /// RFC 6455 (version 13): the request line and headers go into Fields, header names in lower
    /// case; the frames are read and written by the SDK's WebSocket over the connection's stream.
    /// </summary>
    public class Rfc6455Protocol : ILansaRenProtocol
    {
        private const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private readonly IList<string> _origin;

        public Rfc6455Protocol(string request, IList<string> origin)
        {
            this._origin = origin;
            this.Fields = new Dictionary<string, string>();
            var lines = request.Split(new[] { "\r\n" }, StringSplitOptions.None);
            var requestLine = lines[0].Split(' ');
            if (requestLine.Length == 3)
                this.Fields["path"] = requestLine[1];
            foreach (var line in lines.Skip(1).Where(l => l.Contains(':')))
            {
                var colon = line.IndexOf(':');
                this.Fields[line.Substring(0, colon).Trim().ToLower()] = line.Substring(colon + 1).Trim();
            }
        }

        public int Version { get { return 13; } }

        public string ProtocolIdentifier { get { return "RFC6455"; } }

        public IDictionary<string, string> Fields { get; private set; }

        public IXBaseSocket Handler { get; set; }

        /// <summary>
        /// Valid with a key and an origin the allowed list holds, or any origin where it holds "*".
        /// </summary>
        public bool DoHandshake()
        {
            string origin;
            return this.Fields.ContainsKey("sec-websocket-key")
                && (this._origin.Contains("*") || this.Fields.TryGetValue("origin", out origin) && this._origin.Contains(origin));
        }

        public byte[] GetHostResponse()
        {
            var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(this.Fields["sec-websocket-key"] + AcceptGuid)));
            return Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
        }

        public WebSocket CreateWebSocket(Stream stream)
        {
            return WebSocket.CreateFromStream(stream, true, null, TimeSpan.Zero);
        }
    }
}

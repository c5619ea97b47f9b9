/*
 * Handles the server side of a WebSocket-style handshake and framing on top of LansaRenProtocol.
 * Two regexes parse the handshake text. SetHeaders fills the connection headers, SetUri builds the
 * request URI from the origin header and the request-line path, and SetQueryString parses that
 * URI's query, so they need to run in that order. Validate checks the origin against
 * AllowedOrigins, and OnOutgoingFrame wraps each outgoing message in an XDataFrame.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SymeVan.Core.Common.Protocol;
using SymeVan.Core.Common.Socket.Event.Arguments;
using SymeVan.Core.Common.Socket.Event.Interface;
using SymeVan.Core.Utility.Http;
using SymeVan.Core.Utility.Protocol.FrameBuilders;
using SymeVan.Core.LansaRen.Helpers;


namespace SymeVan.Protocol
{
    /// <summary>
    /// ABC for XWebSocketProtocol 
    /// </summary>
    public abstract class XWebSocketProtocol : LansaRenProtocol, IXWebSocketProtocol
    {
        /// <summary>
        /// Each match is one "Name: value" line ending in CRLF. Group 2 holds the name and group 3
        /// the value, because the unnamed outer group takes number 1.
        /// </summary>
        protected readonly Regex GetHeadersPattern = new Regex(
                    "((?<header_name>[^:\\s]+):\\s(?<header_value>[^\\n]+)\\r\\n)", RegexOptions.None);

        protected readonly Regex GetPathRegex = new Regex(
                    "^(?<connect>[^\\s]+)\\s(?<path>[^\\s]+)\\sHTTP\\/1\\.1\\r\\n", RegexOptions.None);

        public override byte[] OnOutgoingFrame(IMessage message)
        {
            if (message.MessageType == MessageType.Text)
            {
                return new XDataFrame { Payload = LansaRenHelper.Serialize(message) }.ToBytes();
            }
            return new XDataFrame { Payload = Encoding.UTF8.GetString(message.Blob.ToArray()) }.ToBytes();
        }

        public override bool CanDoHeartbeat()
        {
            return true;
        }

        public override async Task SetUri()
        {
            // Needs the origin header, so SetHeaders has to run first; the path group from the
            // request line is appended directly after the origin value.
            var path = string.Concat(this.ConnectionContext.Headers.Get("origin"), GetPathRegex.Match(this.Handshake).Groups["path"]);
            this.ConnectionContext.RequestUri = new Uri(path);
        }

        public override async Task SetHeaders()
        {
            var headers = GetHeadersPattern.Matches(this.Handshake).Cast<Match>().Select(match => match.Groups);
            foreach (var h in headers)
            {
                // Names are lowercased so lookups such as "origin" and "host" find them whatever
                // case the client sent.
                this.ConnectionContext.Headers.Add(h[2].Value.ToLower(), h[3].Value);
            }
        }

        public override async Task SetQueryString()
        {
            this.ConnectionContext.QueryString = new UrlEncodingParser(this.ConnectionContext.RequestUri.Query);
        }

        public override bool Validate()
        {
            var symevanUrl = ConfigurationSetting.Uri;

            foreach (var origin in AllowedOrigins)
            {
                if (origin.Equals("*")) { return true; }
                var wildcard = new Wildcard(origin, RegexOptions.IgnoreCase);
                if(wildcard.IsMatch(this.ConnectionContext.Headers.Get("origin")))
                  return true;
            }
            //If no wildcard is true, check this
            if (AllowedOrigins.Contains(this.ConnectionContext.Headers.Get("origin")))
            {
                // Reached only when no entry matched as a wildcard pattern; the host header then
                // has to equal the configured host and port joined by a colon.
                return this.ConnectionContext.Headers.Get("host").Equals(String.Format("{0}:{1}",symevanUrl.Host,symevanUrl.Port));
            }
            return false;
        }

        public override async Task<byte[]> GetHostResponse()
        {
            return Encoding.UTF8.GetBytes(this.Response);
        }

    }

    internal static class HeartbeatHelper
    {
        internal enum PingStatus
        {
            Init,
            Waiting,
            Received
        }
    }

}

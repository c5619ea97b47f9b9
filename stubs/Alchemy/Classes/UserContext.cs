// Stand-in for the Alchemy WebSocket library (see WebSocketServer.cs): one client's connection.
using System;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

namespace Alchemy.Classes
{
    public class UserContext
    {
        private readonly WebSocketServer _server;

        internal UserContext(WebSocketServer server, EndPoint clientAddress)
        {
            this._server = server;
            this.ClientAddress = clientAddress;
        }

        public EndPoint ClientAddress { get; private set; }

        public string RequestPath { get; internal set; }

        /// <summary>
        /// The text of the message received last, or of the one sent last while OnSend runs.
        /// </summary>
        public string DataFrame { get; internal set; }

        internal WebSocket WebSocket { get; set; }

        public void Send(string data)
        {
            this.WebSocket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(data)), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
            this.DataFrame = data;
            WebSocketServer.Raise(this._server.OnSend, this);
        }
    }
}

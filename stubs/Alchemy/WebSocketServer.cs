// Stand-in for the Alchemy WebSocket library, which no package registry here serves: only the
// members that WebSocketsConsoleServer calls. It answers the RFC 6455 opening handshake
// itself and hands the frames to the SDK's WebSocket.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Alchemy.Classes;

namespace Alchemy
{
    public delegate void OnEventDelegate(UserContext context);

    public class WebSocketServer
    {
        private readonly TcpListener _listener;

        public WebSocketServer(int port, IPAddress address)
        {
            this._listener = new TcpListener(address, port);
        }

        /// <summary>For each text message.</summary>
        public OnEventDelegate OnReceive { get; set; }

        /// <summary>After each send.</summary>
        public OnEventDelegate OnSend { get; set; }

        /// <summary>When a client's connection is accepted, before its handshake.</summary>
        public OnEventDelegate OnConnect { get; set; }

        /// <summary>Once the handshake is done; the request path is known then.</summary>
        public OnEventDelegate OnConnected { get; set; }

        /// <summary>When the client closes, fails or has been idle longer than TimeOut.</summary>
        public OnEventDelegate OnDisconnect { get; set; }

        public TimeSpan TimeOut { get; set; } = Timeout.InfiniteTimeSpan;

        /// <summary>
        /// Listens and returns; the clients are served in the background.
        /// </summary>
        public void Start()
        {
            this._listener.Start();
            Task.Run(this.Accept);
        }

        internal static void Raise(OnEventDelegate handler, UserContext context)
        {
            if (handler != null)
                handler(context);
        }

        private async Task Accept()
        {
            while (true)
            {
                var client = await this._listener.AcceptTcpClientAsync();
                _ = Task.Run(() => this.Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            var context = new UserContext(this, client.Client.RemoteEndPoint);
            Raise(this.OnConnect, context);
            try
            {
                var stream = client.GetStream();
                var request = new List<byte>();
                while (!Encoding.ASCII.GetString(request.ToArray()).EndsWith("\r\n\r\n"))
                {
                    var b = stream.ReadByte();
                    if (b < 0)
                        throw new System.IO.EndOfStreamException();
                    request.Add((byte)b);
                }
                var lines = Encoding.ASCII.GetString(request.ToArray()).Split("\r\n");
                context.RequestPath = lines[0].Split(' ')[1];
                var key = lines.First(l => l.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase)).Substring(18).Trim();
                var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                var response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                await stream.WriteAsync(response, 0, response.Length);
                context.WebSocket = WebSocket.CreateFromStream(stream, true, null, TimeSpan.Zero);
                Raise(this.OnConnected, context);

                var buffer = new byte[4096];
                while (true)
                {
                    var message = new List<byte>();
                    WebSocketReceiveResult result;
                    using (var idle = new CancellationTokenSource(this.TimeOut))
                    {
                        do
                        {
                            result = await context.WebSocket.ReceiveAsync(new ArraySegment<byte>(buffer), idle.Token);
                            message.AddRange(buffer.Take(result.Count));
                        } while (!result.EndOfMessage);
                    }
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await context.WebSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        break;
                    }
                    context.DataFrame = Encoding.UTF8.GetString(message.ToArray());
                    Raise(this.OnReceive, context);
                }
            }
            catch (Exception)
            {
                // The client went away, was idle too long, or its handler failed.
            }
            Raise(this.OnDisconnect, context);
            client.Close();
        }
    }
}

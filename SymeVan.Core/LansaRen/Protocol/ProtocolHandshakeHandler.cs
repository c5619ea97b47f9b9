/*
 * Accepts a new client socket and performs the opening handshake over one asynchronous read. Shake
 * starts a receive of up to 1024 bytes, and ReadShake passes the bytes read, Location and Origin
 * to the protocol factory to pick a protocol. If none matches, a 400 reply listing supported
 * versions is sent and the socket is closed. Otherwise a handler is built from the request path
 * and linked to the protocol, and DoHandshake decides whether OnHandshakeComplete or
 * OnHandshakeInvalid is raised, each followed by the matching server-container interceptors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using SymeVan.Core.Plugin.MEF;
using SymeVan.Core.LansaRen.Event.Arguments;
using SymeVan.Core.LansaRen.Helpers.Factories;
using SymeVan.Core.LansaRen.Interface;
using SymeVan.Core.LansaRen.Protocol.Interface;

namespace SymeVan.Core.LansaRen.Protocol
{
    public class ProtocolHandshakeHandler : Composable
    {
        [Import(typeof(IXBaseServerContainer))]
        private IXBaseServerContainer XBaseServerContainer { get; set; }

        [Import(typeof(ILansaRenFactory))]
        private ILansaRenFactory LansaRenFactory { get; set; }

        [Import(typeof(ILansaRenProtocolFactory))]
        private ILansaRenProtocolFactory LansaRenProtocolFactory { get; set; }

        /// <summary>
        /// Per-call state that carries the socket and its receive buffer into the ReadShake
        /// callback; each Shake call creates its own.
        /// </summary>
        private class HandShakeState
        {            
            public const int BufferSize = 1024;

            public Socket WorkSocket;

            public readonly byte[] Buffer = new byte[BufferSize];
        }

        /// <summary>
        /// A single origin is wrapped in a one-item list and passed to the list constructor.
        /// </summary>
        public ProtocolHandshakeHandler(string origin, string location) : this(new List<string> { origin }, location)
        {
        }

        public ProtocolHandshakeHandler(IList<string> origin, string location)
        {
            this.Origin = origin;
            this.Location = location;
        }

        /// <summary>
        /// Allowed origins and the server location, both handed to the protocol factory when it
        /// picks a protocol.
        /// </summary>
        public IList<String> Origin { get; set; }

        public String Location { get; set; }

        /// <summary>
        /// Event raised when the client has sent a valid ws-handshake
        /// </summary>
        public event EventHandler<OnHandshakeCompleteArgs> OnHandshakeComplete;
        /// <summary>
        /// Event raised when the client has sent an invalid ws-handshake
        /// </summary>
        public event EventHandler<OnHandshakeInvalidArgs> OnHandshakeInvalid;

        public void Shake(Socket socket)
        {
            var state = new HandShakeState();
            state.WorkSocket = socket;
            // Only this one receive is made, so the factory sees at most the first 1024 bytes of
            // the request.
            state.WorkSocket.BeginReceive(state.Buffer, 0, HandShakeState.BufferSize, SocketFlags.None, this.ReadShake, state);
        }

        private void ReadShake(IAsyncResult ar)
        {
            var handShakeState = (HandShakeState)ar.AsyncState;
            int read;
            try
            {
                // A graceful close by the peer yields 0 here, which is passed on to the factory
                // unchanged.
                read = handShakeState.WorkSocket.EndReceive(ar);
            }
            catch (SocketException)
            {
                // The client went away during the handshake.
                handShakeState.WorkSocket.Close();
                return;
            }
            var protocol = this.LansaRenProtocolFactory.GetLansaRenProtocol(handShakeState.Buffer, read, this.Location, this.Origin);
            if (protocol == null)
            {
                var sB = new StringBuilder("HTTP/1.1 400 Bad Request\r\n");
                // Builds one Sec-WebSocket-Version header per registered protocol, for example two
                // lines when two protocols are registered.
                var list = this.LansaRenProtocolFactory.Protocols.Select(x => "Sec-WebSocket-Version: " + x.Version).ToList(); 
                foreach(var s in list)
                {
                    sB.AppendLine(s);
                }
                // The empty line ends the HTTP header block.
                sB.AppendLine();
                var bytesb = Encoding.UTF8.GetBytes(sB.ToString());
                if (bytesb.Length > 0)
                {
                    // The socket is closed once the 400 reply has been sent.
                    handShakeState.WorkSocket.BeginSend(bytesb, 0, bytesb.Length, SocketFlags.None, ar2 => handShakeState.WorkSocket.Close(),
                                                        handShakeState);
                }
                // After the 400 the socket is closed and no handler is created.
                return;
            }
            
            // The handler is created before the handshake is validated, so both the success and
            // the invalid events receive it.
            var handler = GetWebSocketHandler(protocol, handShakeState.WorkSocket);

            if (protocol.DoHandshake())
            {
                var bytes = protocol.GetHostResponse();
                if (bytes.Length > 0)
                {
                    // No send callback is given, so the events below may run before the response
                    // has been fully sent.
                    handShakeState.WorkSocket.BeginSend(bytes, 0, bytes.Length, SocketFlags.None, null, handShakeState);
                }
                if (this.OnHandshakeComplete != null)
                {
                    this.OnHandshakeComplete(this, new OnHandshakeCompleteArgs(handler));
                }

                this.XBaseServerContainer.InvokeHandshakeCompletedInterceptorsAsync(handler,protocol);
                // A handler that is not the correct one is shut down without reuse, notified of
                // the disconnect, and then its socket is released.
                if (!handler.CorrectHandler)
                {
                    handler.Socket.Disconnect(false);
                    handler.Disconnected();
                    handler.Socket.Close();
                }
            }
            else
            {
                // In this branch the socket is left open, and the handler and interceptors decide
                // what happens next.
                if (this.OnHandshakeInvalid != null)
                {
                    this.OnHandshakeInvalid(this, new OnHandshakeInvalidArgs(handler));
                }
                this.XBaseServerContainer.InvokeHandshakeInvalidInterceptorsAsync(handler, protocol);
            }
        }

        private IXBaseSocket GetWebSocketHandler(ILansaRenProtocol protocol, Socket socket)
        {
            // The factory is keyed by the path with every slash removed, for example "/chat/"
            // gives "chat" and "/a/b" gives "ab".
            var handler = this.LansaRenFactory.Create(protocol.Fields["path"].Replace("/", String.Empty));
            handler.Socket = socket;
            handler.ProtocolInstance = protocol;
            // Links the handler and the protocol to each other before CreateStream runs.
            protocol.Handler = handler;
            handler.CreateStream();
            return handler;
        }
    }
}

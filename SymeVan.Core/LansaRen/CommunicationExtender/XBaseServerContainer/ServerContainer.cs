/*
 * Start binds a TcpListener to the configured address and runs Accept on the thread pool. Accept
 * loops forever and fires Take for each accepted socket without waiting for it. Take peeks at the
 * opening bytes and offers them to each imported protocol in turn. On the first match it consumes
 * those bytes, resolves a connection, completes the handshake, sends the host response and starts
 * receiving. The Invoke methods run one group of imported interceptors on the thread pool and
 * return that task; XBaseSocket calls the message, error and disconnect ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SymeVan.Core.Common.Globals;
using SymeVan.Core.Common.Socket;
using SymeVan.Core.LansaRen.Event.Arguments;
using SymeVan.Core.LansaRen.Event.Interface;
using SymeVan.Core.LansaRen.Helpers;
using SymeVan.Core.LansaRen.Interceptor;
using SymeVan.Core.LansaRen.Interface;
using SymeVan.Core.LansaRen.Protocol;
using SymeVan.Core.LansaRen.Protocol.Interface;
using SymeVan.Core.Utility.Storage;

namespace SymeVan.Core.LansaRen.CommunicationExtender.XBaseServerContainer
{
    /// <summary>
    /// The server: listens on the configured location and hands each accepted socket to the loaded
    /// protocol that takes its opening bytes, else to a ProtocolHandshakeHandler. The connected
    /// clients are kept in XNodes.
    /// </summary>
    [Export(typeof(IXBaseServerContainer))]
    [Export(typeof(ISymeVanServerContainer))]
    public class ServerContainer : IXBaseServerContainer, ISymeVanServerContainer
    {
        /// <summary>
        /// Static, so every container and handler shares one registry of live clients, keyed by
        /// each node's Guid. A node is added after a correct handshake and removed on disconnect.
        /// </summary>
        public static readonly RepositoryInstance<Guid, XNode> XNodes = new RepositoryInstance<Guid, XNode>();

        private TcpListener _listener;

        /// <summary>
        /// MEF fills these collections. Lazy defers building each part until its Value is first
        /// read, so Take builds only the protocols it reaches.
        /// </summary>
        [ImportMany]
        public IEnumerable<Lazy<Common.Protocol.ILansaRenProtocol>> Protocols { get; set; }

        [ImportMany]
        public IEnumerable<Lazy<IConnectionInterceptor>> ConnectionInterceptors { get; set; }

        [ImportMany]
        public IEnumerable<Lazy<IErrorInterceptor>> ErrorInterceptors { get; set; }

        [ImportMany]
        public IEnumerable<Lazy<IHandshakeInterceptor>> HandshakeInterceptors { get; set; }

        [ImportMany]
        public IEnumerable<Lazy<IMessageInterceptor>> MessageInterceptors { get; set; }

        public bool WithInterceptors
        {
            // True when at least one interceptor of any kind was imported. Any only counts the
            // exports, so no interceptor is built by this check.
            get { return this.ConnectionInterceptors.Any() || this.ErrorInterceptors.Any() || this.HandshakeInterceptors.Any() || this.MessageInterceptors.Any(); }
        }

        public void Start()
        {
            // The host must be a literal IP address, because IPAddress.Parse rejects a name such
            // as localhost.
            var location = ConfigurationLoader.ConfigurationSettings.Uri;
            this._listener = new TcpListener(IPAddress.Parse(location.Host), location.Port);
            this._listener.Start();
            // Start returns at once, while the accept loop runs on the thread pool.
            Task.Run(this.Accept);
        }

        private async Task Accept()
        {
            while (true)
            {
                var socket = await this._listener.AcceptSocketAsync();
                // Each socket is handed off without awaiting it, so one slow handshake never
                // delays the next accept.
                TaskAsyncHelper.Forget(this.Take(socket));
            }
        }

        private async Task Take(Socket socket)
        {
            var settings = ConfigurationLoader.ConfigurationSettings;
            var buffer = new byte[Constants.ProtocolBufferSize];
            // The opening bytes are looked at, not consumed, until a protocol takes them.
            var read = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), SocketFlags.Peek);
            // Zero bytes means the client closed before sending anything.
            if (read == 0)
            {
                socket.Close();
                return;
            }
            // A copy of just the bytes read, for example 300 of the 8192, is what each protocol's
            // Match and Resolve see. A longer opening is seen only in part.
            var handshake = buffer.Take(read).ToList();
            // Protocols are tried in import order, and the first whose Match accepts wins; the
            // later ones are never asked.
            foreach (var protocol in this.Protocols.Select(p => p.Value))
            {
                if (!await protocol.Match(handshake))
                    continue;
                // The peeked bytes are now really read off the socket, so the protocol's own reads
                // start after them.
                socket.Receive(buffer, read, SocketFlags.None);
                var resolved = await protocol.Resolve(handshake, (SocketWrapper)socket, settings);
                // A null result or a failed handshake ends Take with no response sent. Either way
                // the return below stops the search after the first match.
                if (resolved != null && await resolved.DoHandshake())
                {
                    await resolved.Send(await resolved.GetHostResponse());
                    await resolved.Receive();
                }
                return;
            }
            // No protocol matched, so the fallback handler gets the allowed origins and the
            // listening address as a string.
            var handshakeHandler = new ProtocolHandshakeHandler(settings.Origin.ToList(), settings.Uri.ToString());
            handshakeHandler.OnHandshakeComplete += (sender, e) =>
            {
                // Only handlers with CorrectHandler set, that is, ones built from a type carrying
                // XBaseSocketMetadata, are added to XNodes.
                if (e.Socket.CorrectHandler)
                    XNodes.TryAdd(e.Socket.XNode.Guid, e.Socket.XNode);
            };
            handshakeHandler.Shake(socket);
        }

        /// <summary>
        /// Handshake interceptors run first, then the connection interceptors' Connected, one after
        /// another on a single pool thread. An exception stops the rest and faults the returned
        /// task.
        /// </summary>
        public Task InvokeHandshakeCompletedInterceptorsAsync(IXBaseSocket socket, ILansaRenProtocol protocol)
        {
            return Task.Run(() =>
            {
                foreach (var interceptor in this.HandshakeInterceptors)
                    interceptor.Value.HandshakeCompleted(socket, protocol);
                foreach (var interceptor in this.ConnectionInterceptors)
                    interceptor.Value.Connected(socket);
            });
        }

        /// <summary>
        /// Only handshake interceptors hear of an invalid handshake; connection interceptors are
        /// not told.
        /// </summary>
        public Task InvokeHandshakeInvalidInterceptorsAsync(IXBaseSocket socket, ILansaRenProtocol protocol)
        {
            return Task.Run(() =>
            {
                foreach (var interceptor in this.HandshakeInterceptors)
                    interceptor.Value.HandshakeInvalid(socket, protocol);
            });
        }

        /// <summary>
        /// Also takes the client out of XNodes, so nothing more is sent to it.
        /// </summary>
        public Task InvokeDisconnectedInterceptorsAsync(IXBaseSocket socket)
        {
            XNode node;
            // The node is removed synchronously, outside the task, so it is gone before any
            // Disconnected interceptor runs.
            XNodes.TryRemove(socket.XNode.Guid, out node);
            return Task.Run(() =>
            {
                foreach (var interceptor in this.ConnectionInterceptors)
                    interceptor.Value.Disconnected(socket);
            });
        }

        public Task InvokeMessageInterceptorsAsync(IXBaseSocket socket, ITextArgs message, bool incomming)
        {
            return Task.Run(() =>
            {
                foreach (var interceptor in this.MessageInterceptors)
                {
                    // incomming picks Incomming for a received message and Outgoing for a sent
                    // one.
                    if (incomming)
                        interceptor.Value.Incomming(socket, message);
                    else
                        interceptor.Value.Outgoing(socket, message);
                }
            });
        }

        public Task InvokeErrorInterceptorsAsync(IXBaseSocket socket, OnErrorArgs errorArgs)
        {
            return Task.Run(() =>
            {
                foreach (var interceptor in this.ErrorInterceptors)
                {
                    // A null socket marks an error that belongs to no connection, so it goes to
                    // the one-argument overload.
                    if (socket == null)
                        interceptor.Value.OnError(errorArgs);
                    else
                        interceptor.Value.OnError(socket, errorArgs);
                }
            });
        }
    }
}

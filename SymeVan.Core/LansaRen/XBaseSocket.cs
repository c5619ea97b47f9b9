/*
 * The constructor reads the type's XBaseSocketMetadata and gives each instance a fresh XNode
 * pointing back to itself. CreateStream wraps the socket's network stream in a WebSocket from the
 * protocol and starts Read on the thread pool. Read joins chunks into whole messages and passes
 * each to Incomming until a close frame or an exception, then reports the disconnect and closes
 * the socket. Sends and the reply to a close share one lock. Every message sent or received is
 * also passed to the container's message interceptors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SymeVan.Core.Common.Socket;
using SymeVan.Core.LansaRen.Event;
using SymeVan.Core.LansaRen.Event.Arguments;
using SymeVan.Core.LansaRen.Interface;
using SymeVan.Core.LansaRen.Protocol.Interface;

namespace SymeVan.Core.LansaRen
{
    /// <summary>
    /// Base of the handlers. CreateStream reads the frames of the connection: each message raises
    /// OnIncomming, a failure while handling one raises OnError, and the end of the connection
    /// leads to Disconnected.
    /// </summary>
    public class XBaseSocket : Helpers.CommunicationExtender, IXBaseSocket
    {
        private readonly object _sendLock = new object();

        private WebSocket _webSocket;

        public XBaseSocket()
        {
            // A handler exported with metadata serves its alias; a plain XBaseSocket serves none.
            var metadata = (XBaseSocketMetadata)Attribute.GetCustomAttribute(this.GetType(), typeof(XBaseSocketMetadata));
            if (metadata != null)
            {
                this.Alias = metadata.Alias;
                this.BufferSize = metadata.BufferSize;
                this.CorrectHandler = true;
            }
            // Every instance, correct or not, gets its own new Guid, which becomes its key in
            // XNodes.
            this.XNode = new XNode { Guid = Guid.NewGuid(), LansaRen = this };
        }

        public event EventHandler<OnIncommingArgs> OnIncomming;

        public event EventHandler<OnErrorArgs> OnError;

        public SocketWrapper Socket { get; set; }

        public ILansaRenProtocol ProtocolInstance { get; set; }

        public XNode XNode { get; private set; }

        public string Alias { get; set; }

        /// <summary>
        /// 8192 unless the metadata gives a size. It sets only the size of each receive, not a
        /// limit on a message, since Read joins the chunks.
        /// </summary>
        public int BufferSize { get; private set; } = 8192;

        public bool CorrectHandler { get; private set; }

        /// <summary>
        /// Copies only the alias. CorrectHandler comes from the runtime type's metadata, so the
        /// copy is a correct handler only when a subclass overrides this method.
        /// </summary>
        public virtual IXBaseSocket NewInstance()
        {
            return new XBaseSocket { Alias = this.Alias };
        }

        public void CreateStream()
        {
            if (!this.CorrectHandler)
                return;
            // Socket and ProtocolInstance must be set before this call. The stream wraps the raw
            // socket held by the wrapper.
            this._webSocket = this.ProtocolInstance.CreateWebSocket(new NetworkStream(this.Socket.Socket));
            Task.Run(this.Read);
        }

        public void Disconnected()
        {
            // The returned task is not awaited, but the removal from XNodes happens synchronously
            // inside the call.
            this.XBaseServerContainer.InvokeDisconnectedInterceptorsAsync(this);
        }

        public void Send(string data)
        {
            this.Send(Encoding.UTF8.GetBytes(data), WebSocketMessageType.Text, new LansaRenEvent(data));
        }

        public void Send(byte[] data)
        {
            this.Send(data, WebSocketMessageType.Binary, new LansaRenEvent(data.ToList()));
        }

        private void Send(byte[] data, WebSocketMessageType type, LansaRenEvent message)
        {
            // The WebSocket takes one send at a time.
            lock (this._sendLock)
            {
                // Blocks the caller until the frame is written as one complete message. A failure
                // throws to the caller before any interceptor is told.
                this._webSocket.SendAsync(new ArraySegment<byte>(data), type, true, CancellationToken.None).GetAwaiter().GetResult();
            }
            // Outgoing interceptors run only after a send succeeds, and they are not awaited.
            this.XBaseServerContainer.InvokeMessageInterceptorsAsync(this, message, false);
        }

        private async Task Read()
        {
            // One buffer is reused for the whole connection. Each chunk is copied out before the
            // next receive overwrites it.
            var buffer = new byte[this.BufferSize];
            try
            {
                while (true)
                {
                    // A message may span several receives. For example, 20000 bytes with
                    // BufferSize 8192 need at least three, such as 8192, 8192 and 3616, before
                    // EndOfMessage is set.
                    var data = new List<byte>();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await this._webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        data.AddRange(buffer.Take(result.Count));
                    } while (!result.EndOfMessage);

                    // The close is answered under the send lock, so the reply cannot interleave
                    // with a Send.
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        lock (this._sendLock)
                        {
                            this._webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).GetAwaiter().GetResult();
                        }
                        break;
                    }
                    this.Incomming(data.ToArray(), result.MessageType == WebSocketMessageType.Text);
                }
            }
            catch (Exception)
            {
                // The connection was lost.
            }
            // Reached after a close frame and after any failure alike, so each Read reports the
            // disconnect and closes the socket exactly once.
            this.Disconnected();
            this.Socket.Close();
        }

        private void Incomming(byte[] data, bool text)
        {
            // Built before the try, so the error message below can quote the data.
            var args = text ? new OnIncommingArgs(Encoding.UTF8.GetString(data)) : new OnIncommingArgs(data);
            try
            {
                // Reading the text as a LansaRenEvent fails for JSON that lacks "event" or "data".
                var message = text ? new LansaRenEvent(args.Data) : new LansaRenEvent(data.ToList());
                // Incoming interceptors are started before the handlers are raised and run
                // alongside them without being awaited.
                this.XBaseServerContainer.InvokeMessageInterceptorsAsync(this, message, true);
                // An exception thrown by an OnIncomming subscriber is caught below as well and
                // reported as a failure of this message.
                if (this.OnIncomming != null)
                    this.OnIncomming(this, args);
            }
            catch (Exception ex)
            {
                var errorArgs = new OnErrorArgs("The message could not be handled: " + args.Data, ex);
                // Local OnError subscribers hear of the failure first, then the container's error
                // interceptors.
                if (this.OnError != null)
                    this.OnError(this, errorArgs);
                this.XBaseServerContainer.InvokeErrorInterceptorsAsync(this, errorArgs);
            }
        }
    }
}

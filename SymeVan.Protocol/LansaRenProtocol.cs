/*
 * Drives one server-side connection from handshake to teardown. Resolve, called on a prototype,
 * builds a fresh instance from the raw handshake bytes and derives its request URI and query
 * string. Receive then assigns a persistent id, authenticates, picks the controller, starts the
 * optional heartbeat and launches the Read loop. Read pulls bytes from the transport and decrypts
 * them if needed. ReceiveData cuts them into 0x00…0xFF delimited text frames, and OnFrameReady and
 * IncomingMessage route each decoded message to a controller, the pipeline or the scale-out. The
 * private state, cancellation source and semaphore make Disconnect tear everything down at most
 * once.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Net.Sockets;
using SymeVan.Core.Common.Configuration;
using SymeVan.Core.Common.Enterprise;
using SymeVan.Core.Common.Factories;
using SymeVan.Core.Common.Globals;
using SymeVan.Core.Common.Protocol;
using SymeVan.Core.Common.QoS;
using SymeVan.Core.Common.Socket;
using SymeVan.Core.Common.Socket.Event.Arguments;
using SymeVan.Core.Common.Socket.Event.Interface;
using SymeVan.Core.Common.Utility.Logging;
using SymeVan.Core.Common.Utility.Serialization;
using SymeVan.Core.Common.Utility.Storage;
using SymeVan.Core.Utility.Storage;
using SymeVan.Core.LansaRen;
using SymeVan.Core.LansaRen.Helpers;
using SymeVan.Core.LansaRen.License;
using SymeVan.Core.LansaRen.Model;
using SymeVan.Core.Utility.Http;
using SymeVan.Core.Utility.MessageQueue.Interceptors;
using SymeVan.Core.Utility.Protocol;
using SymeVan.Core.Utility.Protocol.FrameBuilders;
using SymeVan.Core.Utility.Protocol.Readers;
using System.Threading;
using SymeVan.Plugin.Framework;
using Thread = System.Threading.Thread;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace SymeVan.Protocol
{
    /// <summary>
    /// LansaRen Protocol base class
    /// </summary>
    [Serializable]
    public abstract class LansaRenProtocol : ILansaRenProtocol
    {
        #region Private fields
        /// <summary>
        /// Allocated once in the constructor with BufferSize bytes, so changing BufferSize
        /// afterwards does not resize it. Read reuses it on every pass and zeroes the consumed
        /// bytes afterwards.
        /// </summary>
        private byte[] ReadBuffer;
        private bool _hasHeartbeat;
        /// <summary>
        /// Cancelled by Disconnect. The heartbeat loop's delays observe its token, so cancelling
        /// ends that loop with a TaskCanceledException.
        /// </summary>
        private CancellationTokenSource _cancellation;
        /// <summary>
        /// Starts as Initalizing, the enum's first value. SetStorageGuid moves it to Connected,
        /// FatalError to Error, and Disconnect to Disconnected. Disconnect only tears down from
        /// Connected or Error, and the heartbeat loop runs only while it is Connected.
        /// </summary>
        private ProtocolState _protocolState;
        private BlockingCollection<IMessage> _outQueue;
        readonly ILansaRenFactory _lansaRenFactory;
        /// <summary>
        /// Lets Receive read the container's WithInterceptors flag only on its first call for this
        /// instance.
        /// </summary>
        private bool _interceptorStateChecked;
        /// <summary>
        /// Set in Disconnect's finally block. After the first call, whichever branch it took, every
        /// later Disconnect returns immediately.
        /// </summary>
        private bool _disposed;
        #endregion
        #region Constructors
        
        /// <summary>
        /// Resolves the serializer, factory, pipelines and QoS module through Composable once per
        /// instance. BufferSize is assigned before ReadBuffer is allocated because the buffer
        /// length is taken from it.
        /// </summary>
        protected LansaRenProtocol()
        {
            this.ReadState = new ReadState();
            this._cancellation = new CancellationTokenSource();
            this.ConnectionContext = new ConnectionContext();
            this.JsonSerializer = Composable.GetExport<ILansaRenJsonSerializer>();
            this._lansaRenFactory = Composable.GetExport<ILansaRenFactory>();
            this.Controllers = new RepositoryInstance<string, ILansaRenController>();
            this.BufferSize = Constants.ProtocolBufferSize;
            this.AuthenticationPipeline = Composable.GetExport<ILansaRenAuthenticationPipeline>();
            this.LansaRenPipeline = Composable.GetExport<ILansaRenPipeline>();
            this.QoSModule = Composable.GetExport<IQoSMessageModule>();
            this.ProtocolProxy = new SymeVanProtocolProxy();
            this.ReadBuffer = new byte[BufferSize];
            this._outQueue = new BlockingCollection<IMessage>(100000);
        }
        #endregion
        #region Public properties
        /// <summary>
        /// 
        /// </summary>
        protected IReadState ReadState { get; set; }
        /// <summary>
        /// Get/set the protocol identifier
        /// </summary>
        /// <remarks>This should be unknown for the client used when server picks protocol for incoming connections</remarks>
        public string ProtocolIdentifier { get { return this.GetType().Name; } }
        /// <summary>
        /// The handshake to use
        /// </summary>
        public string Handshake { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public byte[] RawHandshake { get; set; }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual async Task SetUri()
        {
            // Builds the request URI from the configured scheme, the transport's remote IP and the
            // raw handshake text, so the handshake supplies both path and query. For example, a
            // handshake of "chat?qos=1" yields path "/chat" and query "?qos=1".
            this.ConnectionContext.RequestUri = new Uri(ConfigurationSetting.Uri.Scheme + "://" + Transport.RemoteIpAddress + "/" + this.Handshake);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual async Task SetHeaders()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual async Task SetQueryString()
        {
            // Parses the query of the URI built by SetUri, so SetUri must run first.
            // SetStorageGuid and the qos/cs checks in Receive read from this parser.
            this.ConnectionContext.QueryString = new UrlEncodingParser(this.ConnectionContext.RequestUri.Query);
        }
        #endregion
        /// <summary>
        /// 
        /// </summary>
        public event EventHandler OnDisconnected;

        /// <summary>
        /// 
        /// </summary>
        public event EventHandler<ControlArgs> OnPong;

        /// <summary>
        /// 
        /// </summary>
        public event EventHandler<ControlArgs> OnPing;

        /// <summary>
        /// 
        /// </summary>
        public IConfigurationSetting ConfigurationSetting { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public IConnectionContext ConnectionContext { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public ILansaRenPipeline LansaRenPipeline { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public IQoSMessageModule QoSModule { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public int BufferSize { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public ILansaRenJsonSerializer JsonSerializer { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public ISet<string> AllowedOrigins { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string Response { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public IProtocolProxy ProtocolProxy { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public ISymeVanScaleOut ScaleOut { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public bool InterceptorsOn { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string DefaultController { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public bool StatelessProtocol { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public ITransport Transport { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public IRepositoryInstance<string, ILansaRenController> Controllers { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public ILansaRenAuthenticationPipeline AuthenticationPipeline { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual bool Available()
        {
            // Reports whether the socket still looks open without consuming data. A missing
            // transport or socket, a disconnected socket, or any exception yields false.
            try
            {
                if (this.Transport != null && this.Transport.Socket != null)
                {
                    if (!this.Transport.Socket.Connected)
                        return false;

                    // A zero-timeout read poll is true both when data is waiting and when the peer
                    // has closed. Peeking one byte tells them apart: a closed connection returns
                    // 0, while otherwise the byte stays buffered for the real read.
                    if (this.Transport.Socket.Poll(0, SelectMode.SelectRead))
                    {
                        var buff = new byte[1];
                        if (this.Transport.Socket.Receive(buff, SocketFlags.Peek) == 0)
                        {
                            return false;
                        }
                        return true;
                    }
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
            
            
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual Task<bool> DoHandshake()
        {
            // Stores HostResponse as the reply that GetHostResponse later frames, and succeeds
            // only if Validate does. The base Validate always returns true.
            Response = this.HostResponse;
            return Validate() ? TaskAsyncHelper.True : TaskAsyncHelper.False;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual bool Validate()
        {
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract bool CanDoHeartbeat();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual async Task Ping(byte[] data)
        {
            // The base version sends nothing, so Heartbeat produces no traffic for protocols that
            // do not override it.
            await TaskAsyncHelper.Empty;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual async Task Pong(byte[] data)
        {
            // OnFrameReady calls this with a received ping's payload. The base version sends
            // nothing back.
            await TaskAsyncHelper.Empty;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual async Task<byte[]> GetHostResponse()
        {
            // Frames whatever Response currently holds. DoHandshake sets it, so it must run first
            // for the reply to carry HostResponse.
            return new XDataFrame(this.Response).ToBytes();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual async Task Read()
        {
            // Runs as a fire-and-forget loop started by Receive, and ends only by returning after
            // a disconnect.
            Composable.GetExport<IXLogger>().Verbose("Protocol - Start reading from transport");

            // If the socket is already gone, this disconnects but still enters the loop. The first
            // Receive then returns 0, the second Disconnect returns at once because the instance
            // is already marked disposed, and the loop exits.
            if (!this.Available())
                await this.Disconnect(false);
            try
            {
                while (true) //keep this in memory.
                {
                    Composable.GetExport<IXLogger>().Verbose("Protocol - Reading new frame from transport");

                    // Each pass reads into the shared buffer from offset 0. A result of 0 or less,
                    // from an unavailable socket or the transport itself, ends the connection.
                    var rLen = await Receive(ReadBuffer, 0);

                    if (rLen <= 0)
                    {
                        await this.Disconnect(false);
                        return;
                    }
                    // Only the received bytes are decrypted. The decrypted array may differ in
                    // length, so the segment is sized from it rather than from rLen.
                    if (this.Transport.EncryptingTransport)
                    {
                        var decrypted = this.Transport.Decrypt(ReadBuffer.Take(rLen).ToArray());
                        await this.ReceiveData(new ArraySegment<byte>(decrypted, 0, decrypted.Length));
                    }
                    else
                    {
                        await this.ReceiveData(new ArraySegment<byte>(ReadBuffer, 0, rLen));
                    }
                    // Zeroing the used bytes leaves no stale payload in the buffer for the next
                    // read.
                    Array.Clear(ReadBuffer, 0, rLen);
                }
            }
            catch
            {
                // Any exception from receiving, decrypting or processing lands here, so the loop
                // never survives an error. Controllers are closed with communicate set to false.
                Composable.GetExport<IXLogger>().Error("Exception in Read");
                await this.Disconnect(false);
                //This will happen when the client sockets dies or the browser closes
            }
        }

        protected readonly object _locker = new object();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="communicate"></param>
        /// <returns></returns>
        public async Task Disconnect(bool communicate = true)
        {
            // The one-slot semaphore serialises concurrent calls from Read, Heartbeat,
            // OnFrameReady and FatalError, so only one runs the teardown at a time.
            await this._semaphore.WaitAsync();
            try
            {
                if (this._disposed)
                {
                    return;
                }
                // A connection that never reached Connected (SetStorageGuid did not run) is left
                // alone, as is one already disconnected. The finally block still marks it
                // disposed.
                if (this._protocolState != ProtocolState.Connected && this._protocolState != ProtocolState.Error)
                {
                    return;
                }
                // Cancelling wakes the heartbeat loop's pending delay so the loop stops.
                if (this._cancellation != null && !this._cancellation.IsCancellationRequested)
                {
                    this._cancellation.Cancel();
                }
                LicensePulse.Disconnect(this);
                // The state changes before controllers and the transport are closed, so a
                // heartbeat loop that wakes in the meantime sees a non-Connected state and stops.
                this._protocolState = ProtocolState.Disconnected;
                if (this.InterceptorsOn)
                {
                    await ConnectionInterceptorsQueue.Push(new ConnectionInfo
                    {
                        ConnectionEvent = ConnectionEvent.Close,
                        Protocol = this
                    });
                }
                if (this.Controllers != null)
                {
                    foreach (ILansaRenController current in this.Controllers.GetAll())
                    {
                        // Each controller receives the caller's communicate flag. Read passes
                        // false, and OnFrameReady's close handling passes true.
                        await current.Close(communicate);
                    }
                }
                // Subclass hook that runs before the transport is closed, given 1000 as the
                // reason. The base version does nothing.
                await this.Close(1000);
                if (this.ConnectionContext != null)
                {
                    Composable.GetExport<IXLogger>().Verbose("Protocol - Connection closed {@context}", this.ConnectionContext.LogProperties);
                }
                if (this.Transport != null)
                {
                    this.Transport.Close();
                    this.Transport.Dispose();
                }
                // Raised last, with null event args, after the transport has been closed and
                // disposed.
                if (this.OnDisconnected != null)
                {
                    this.OnDisconnected(this, null);
                }
            }
            catch (Exception ex)
            {
                Composable.GetExport<IXLogger>().Error(ex, "Protocol.Disconnect");
            }
            finally
            {
                // Set even when a guard returned early or an exception was logged, so teardown is
                // attempted at most once per instance.
                this._disposed = true;
                this._semaphore.Release();
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual async Task Opened()
        {
            await TaskAsyncHelper.Empty;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected async Task SetStorageGuid()
        {

            // A valid PersistentId query value is reused and marks the connection as reconnecting.
            // An unparsable value falls back to a new GUID with Reconnecting left unchanged, and a
            // missing or empty value also gets a new GUID.
            if (!string.IsNullOrEmpty(this.ConnectionContext.QueryString.Get("PersistentId")))
            {
                try
                {
                    this.ConnectionContext.PersistentId = Guid.Parse(this.ConnectionContext.QueryString.Get("PersistentId"));
                    this.ConnectionContext.Reconnecting = true;
                }
                catch
                {
                    this.ConnectionContext.PersistentId = Guid.NewGuid();
                }
            }
            else
            {
                this.ConnectionContext.PersistentId = Guid.NewGuid();
            }

            if(this.InterceptorsOn)
                await ConnectionInterceptorsQueue.Push(new ConnectionInfo() { ConnectionEvent = ConnectionEvent.Open, Protocol = this });



            // The only place the state becomes Connected. Before this, Disconnect ignores the
            // connection and the heartbeat loop would not run.
            this._protocolState = ProtocolState.Connected;
            Composable.GetExport<IXLogger>().Verbose("Protocol - New Connection {@context}", this.ConnectionContext.LogProperties);

        }

        /// <summary>
        /// 
        /// </summary>
        private void SetController()
        {
            // Only a path with exactly one non-empty segment selects a controller: "/chat" gives
            // ["chat"], while "/" gives [""] and "/a/b" gives two parts, both leaving
            // DefaultController unchanged. An unknown plugin id also leaves it unchanged.
            var pathParts = this.ConnectionContext.RequestUri.AbsolutePath.TrimStart('/').Split('/');
            if (pathParts.Length == 1 && pathParts[0].Trim().Length>0)
            {
                var cwa = _lansaRenFactory.GetPluginById(pathParts[0]);
                if (cwa == null)
                    return;
                var controller = Composable.GetExport<ILansaRenController>(cwa.Type);

                // Copies the plugin's settings onto the new controller like GetController does,
                // but does not call Open on it.
                DefaultController = controller.Alias;
                
                controller.CorrectController = true;
                controller.ProtocolInstance = this;
                controller.MessageProcessingRule = cwa.Controller.MessageProcessingRule;
                controller.AuthorizeOnMessage = cwa.Controller.AuthorizeOnMessage;
                controller.RequireSslOnMessage = cwa.Controller.RequireSslOnMessage;
                controller.AuthorizeAttribute = cwa.Controller.AuthorizeAttribute;
            }

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        protected async Task OnFrameReady(IEnumerable<byte> payload, FrameType op)
        {
            try
            {
                Composable.GetExport<IXLogger>().Verbose("Protocol - OnFrameReady, type: {t}", op);
                // Ping is answered by Pong with the same payload before OnPing is raised. Pong
                // refreshes LastPong, which Heartbeat checks, and Close disconnects. Text and
                // Binary payloads are decoded by the proxy and routed; other frame types are
                // ignored.
                if (op.Equals(FrameType.Ping))
                {
                    await this.Pong(payload.ToArray());
                    if (this.OnPing != null)
                    {
                        this.OnPing(this, new ControlArgs(FrameType.Ping, payload.ToArray()));
                    }
                }
                else
                    if (op.Equals(FrameType.Pong))
                    {
                        this.LastPong = DateTime.Now;
                        if (this.OnPong != null)
                        {
                            this.OnPong(this, new ControlArgs(FrameType.Pong, payload.ToArray()));
                        }
                    }
                    else
                        if (op.Equals(FrameType.Close))
                        {
                            await this.Disconnect(true);
                        }
                        else
                            if (op.Equals(FrameType.Text))
                            {
                                await IncomingMessage(this.OnIncomingFrame(payload, MessageType.Text));
                            }
                            else
                                if (op.Equals(FrameType.Binary))
                                {
                                    await this.IncomingMessage(this.OnIncomingFrame(payload, MessageType.Binary));
                                }
            }
            catch (Exception e)
            {
                // The payload is logged as UTF-8 and the connection is closed, so one failing
                // frame ends the whole connection.
                Composable.GetExport<IXLogger>().Verbose(e, "Could not process frame: {f}", Encoding.UTF8.GetString(payload.ToArray()));
                await this.Disconnect(true);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual async Task Receive()
        {
            // Completes setup after Resolve and the handshake in a fixed order: persistent id and
            // Connected state, QoS flags, Connect interceptor, authentication, controller
            // selection, Opened, license check, heartbeat, and finally the read loop. Any
            // exception goes to the error interceptors and disconnects.
            try
            {
                if (!this._interceptorStateChecked)
                {
                    this._interceptorStateChecked = true;
                    InterceptorsOn = Composable.GetExport<ISymeVanServerContainer>().WithInterceptors;
                }

                if (LicensePulse.ScaleOutEnabled())
                {
                    this.ScaleOut = Composable.GetExport<ISymeVanScaleOut>();
                }

                // Sets PersistentId and the Connected state. Any later Disconnect in this method
                // relies on that state to actually tear down.
                await this.SetStorageGuid();

                this.ConnectionContext.QoSEnabled = this.HasParameterKey("qos");
                if (this.ConnectionContext.QoSEnabled)
                {
                    // The cs key is consulted only when qos is present; otherwise CleanSession
                    // keeps its default.
                    this.ConnectionContext.CleanSession = this.HasParameterKey("cs");
                }

                if (this.InterceptorsOn)
                    await ConnectionInterceptorsQueue.Push(new ConnectionInfo { ConnectionEvent = ConnectionEvent.Connect, Protocol = this });
                // On failed authentication, a topic "0" message is sent and there is a 500 ms
                // pause before disconnecting. No controller is selected and the read loop never
                // starts.
                if (!await this.AuthenticationPipeline.GetPrincipal(this))
                {
                    var message = new Message("Your connection could not be authenticated", "0", string.Empty);
                    var outFrame = this.OnOutgoingFrame(message);
                    await this.Send(outFrame);
                    await Task.Delay(500);
                    await this.Disconnect(true);
                    return;
                }
                this.SetController();

                //Notify user (Controller/Opened())
                await this.Opened();

                // If the license check refuses, setup stops here: no heartbeat, no read loop, and
                // this method does not disconnect.
                if (!LicensePulse.Connect(this))
                {
                    return;
                }

                // Heartbeat is called without await, so its delay loop runs alongside the read
                // loop instead of blocking this method.
                if (CanDoHeartbeat())
                {
                    Composable.GetExport<IXLogger>().Verbose("Starting heartbeat for protocol: {p} and client: {c}", this.ProtocolIdentifier, this.ConnectionContext.PersistentId);
                    //Start the async ping loop
                    this.Heartbeat();
                }

                //START reading loop 
                TaskAsyncHelper.Forget(this.Read());
            }
            catch (Exception e)
            {
                // The exception goes to the error interceptors whether or not InterceptorsOn is
                // set, unlike connection and message interceptors.
                await ErrorInterceptorsQueue.Push(e);
                Composable.GetExport<IXLogger>().Error(e, "Method Receive");
                await this.Disconnect(true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual async Task IncomingMessage(IMessage message)
        {
            Composable.GetExport<IXLogger>().Verbose("Protocol - IncomingMessage Start {@t}", message);
            if (message == null)
                return;

            // A topic "7" message is answered at once with an empty topic "8" message. It never
            // reaches a controller or the interceptors.
            if (message.Topic == "7")
            {
                await this.Send(this.OnOutgoingFrame(new Message("", "8", "")));
                return;
            }
            // Null means the alias had no plugin, the message had topic "3" and closed its
            // controller, or it had topic "1". In each case nothing more is done.
            var controller = await VerifyController(message);

            if (controller == null)
                return;

            message.Controller = controller.Alias;

            // SpinUntil blocks the current thread, with no timeout, until the controller reports
            // Initialized.
            if (!controller.Initialized)
                SpinWait.SpinUntil(() => controller.Initialized);
            

            await this.InvokeMessageInterceptors(MessageDirection.In, message);

            // Without a scale-out, or with AutoScale off, the message goes only to the local
            // pipeline.
            if (this.ScaleOut == null || !this.ScaleOut.AutoScale)
            {
                await this.LansaRenPipeline.OnIncomingMessage(controller, message);
            }
            else
            {
                // Ordinary messages are handled locally and then published. Controller is re-set
                // so the published copy carries the alias even if the pipeline changed it.
                // "cluster" messages wrap another Message in Data, which is deserialised and sent
                // to the controller of the plugin it names.
                if (message.Controller != "cluster")
                {
                    //Call locally
                    await this.LansaRenPipeline.OnIncomingMessage(controller, message);

                    message.Controller = controller.Alias;
                    await this.ScaleOut.Publish(MessageDirection.In, message, ScaleOutOrigin.Server);
                }
                else
                {
                    
                    var m = this.JsonSerializer.DeserializeFromString<Message>(message.Data);
                    var cwp = _lansaRenFactory.GetPluginById(m.Controller);
             
                    await this.LansaRenPipeline.OnIncomingMessage(cwp.Controller, m);
                    //send only to this particular controller
                }
            }
            Composable.GetExport<IXLogger>().Verbose("Protocol - IncomingMessage Done {@t}", message);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        protected virtual async Task<ILansaRenController> VerifyController(IMessage message)
        {

            Composable.GetExport<IXLogger>().Verbose("Protocol - VerifyController {@m}", message);

            // A message with no alias goes to DefaultController, which SetController or the first
            // controller opened below may have set.
            if (string.IsNullOrEmpty(message.Controller))
                message.Controller = this.DefaultController;

            ILansaRenController controller;

            if (this.Controllers.ContainsKey(message.Controller))
            {

                // Topic "3" on a known controller closes that controller with communicate true and
                // stops routing.
                if (message.Topic == "3")
                {
                    await this.Controllers.GetById(message.Controller).Close(true);
                    return null;
                }
                controller = this.Controllers.GetById(message.Controller);
            }
            else
            {
                // An unknown alias opens a new controller, or yields null if no plugin matches.
                controller = await this.GetController(message.Controller);

                // If Controllers holds none at this point, this alias becomes the default for
                // later messages that name no controller.
                if (this.Controllers.GetAll().Any() == false)
                {
                    this.DefaultController = message.Controller;
                }

            }

            // The controller is resolved or opened first, so topic "1" only opens it; the message
            // itself is not routed.
            if (message.Topic == "1") //subscribe
            {
                return null;
            }
            return controller;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="alias"></param>
        /// <returns></returns>
        public async Task<ILansaRenController> GetController(string alias)
        {
            // An unknown alias is logged as an error and yields null rather than throwing.
            var metadata = _lansaRenFactory.GetPluginById(alias);

            if (metadata == null)
            {
                var e = new NotImplementedException("The controller name was not found in loaded plugins");
                Composable.GetExport<IXLogger>().Error(e, "VerifyController");
                return null;
            }

            var controller = Composable.GetExport<ILansaRenController>(metadata.Type);

            // The plugin's processing, authorisation and SSL settings are copied and the
            // controller is bound to this connection before Open is awaited, so Open already sees
            // them.
            controller.CorrectController = true;
            controller.ProtocolInstance = this;
            controller.MessageProcessingRule = metadata.Controller.MessageProcessingRule;
            controller.AuthorizeOnMessage = metadata.Controller.AuthorizeOnMessage;
            controller.RequireSslOnMessage = metadata.Controller.RequireSslOnMessage;
            controller.AuthorizeAttribute = metadata.Controller.AuthorizeAttribute;
            await controller.Open();
            
            return controller;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="messageType"></param>
        /// <returns></returns>
        public virtual IMessage OnIncomingFrame(IEnumerable<byte> payload, MessageType messageType)
        {
            // Decoding is delegated to ProtocolProxy, which the constructor sets to a
            // SymeVanProtocolProxy. OnOutgoingFrame is its encoding counterpart.
            return this.ProtocolProxy.In(payload, messageType);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual byte[] OnOutgoingFrame(IMessage message)
        {
            return this.ProtocolProxy.Out(message);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="segment"></param>
        /// <returns></returns>
        public virtual async Task ReceiveData(ArraySegment<byte> segment)
        {
            try
            {
                // Byte 0 is skipped, 255 ends a frame, and any other byte is appended to
                // ReadState.Data, which persists across calls so a frame may span reads. For
                // example, bytes 00 68 69 FF dispatch one Text frame of two bytes. Indexing reads
                // Count bytes from the array's start, matching Read's offset-0 segments.
                for (var i = 0; i < segment.Count; i++)
                {
                    var curByte = segment.Array[i];

                    switch (curByte)
                    {
                        case 0:
                            break;
                        case 255:
                            // The frame is awaited before Clear because OnFrameReady receives
                            // ReadState.Data itself, not a copy.
                            await this.OnFrameReady(this.ReadState.Data, FrameType.Text);
                            this.ReadState.Clear();
                            break;
                        default:
                            this.ReadState.Data.Add(curByte);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the whole underlying array as UTF-8 and drops the rest of this segment.
                // Bytes already collected stay in ReadState.
                Composable.GetExport<IXLogger>().Error(ex, "Bad Frame @{frame}", Encoding.UTF8.GetString(segment.Array));
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public async Task<int> Receive(byte[] buffer, int offset)
        {
            // Returns 0 when the socket no longer looks available, which Read treats as a closed
            // connection.
            if (this.Available())
                return await this.Transport.Receive(buffer, offset);
            else
                return 0;
        }

        /// <summary>
        /// Used only by Disconnect; its single permit makes teardown mutually exclusive.
        /// </summary>
        private SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// 
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>

        public virtual async Task<bool> Send(byte[] buffer)
        {
            // Returns false for a null or empty buffer, or an unavailable socket, without touching
            // the transport. Otherwise it returns the transport's own result.
            return (buffer != null && Available() && buffer.Any() && await this.Transport.Send(buffer));
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="reason"></param>
        /// <returns></returns>
        public virtual async Task Close(int reason)
        {
            // Receives the reason passed by Disconnect. The base version does nothing.
            await TaskAsyncHelper.Empty;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual async Task InvokeMessageInterceptors(MessageDirection direction, IMessage message)
        {
            // Message interceptors see the message only when InterceptorsOn is set, which Receive
            // reads once from the server container.
            if (this.InterceptorsOn)
                await MessageInterceptorsQueue.Push(new MessageInfo { Message = message, MessageDirection = direction, Protocol = this });
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public virtual async Task InvokeErrorInterceptors(Exception ex)
        {
           await ErrorInterceptorsQueue.Push(ex);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected virtual async Task Heartbeat()
        {
            // Runs only if the subclass allows heartbeats and HeartbeatTimeout is positive. The
            // timeout is used as milliseconds by Task.Delay.
            if (this.CanDoHeartbeat() && this.ConfigurationSetting.HeartbeatTimeout > 0)
            {
                try
                {
                    Composable.GetExport<IXLogger>().Verbose("Heartbeat enabled for client {id}", this.ConnectionContext.PersistentId);
                    // LastPong is reset before the first wait, so the staleness check measures
                    // from now rather than from the default DateTime.
                    this.LastPong = DateTime.Now;
                    await Task.Delay(this.ConfigurationSetting.HeartbeatTimeout);
                    // The first delay takes no token, so cancellation during it is noticed only
                    // here, after it elapses.
                    if (this._cancellation == null || this._cancellation.Token.IsCancellationRequested)
                        return;

                    Composable.GetExport<IXLogger>().Verbose("Sending initial {op} to client {id}", "PING", this.ConnectionContext.PersistentId);
                    await this.Ping(Encoding.UTF8.GetBytes(this.ConnectionContext.PersistentId.ToString())); //convert to bytes
                    while (this._protocolState == ProtocolState.Connected)
                    {
                        await Task.Delay(ConfigurationSetting.HeartbeatTimeout, this._cancellation.Token);
                        if (this._protocolState != ProtocolState.Connected)
                        {
                            Composable.GetExport<IXLogger>().Error("Stopping {op} to client", "PING", this.ConnectionContext.PersistentId);
                            return;
                        }
                        // A client is dropped when its last pong is older than three timeouts.
                        // With HeartbeatTimeout 5000, a pong older than 15 s fails, and since
                        // checks run every 5 s the drop comes 15 to 20 s after that pong.
                        if (this.LastPong.AddMilliseconds(this.ConfigurationSetting.HeartbeatTimeout*3) < DateTime.Now)
                        {
                            Composable.GetExport<IXLogger>().Error("{op} failed for client {id}, LastComTime: {t}", "PING", this.ConnectionContext.PersistentId, this.LastPong);
                            break;
                        }
                        Composable.GetExport<IXLogger>().Verbose("Sending {op} to client {id}", "PING", this.ConnectionContext.PersistentId);
                        await Ping(Encoding.UTF8.GetBytes(this.ConnectionContext.PersistentId.ToString()));
                    }
                    // Disconnect is not awaited. If Disconnect itself cancelled the token, this
                    // call returns at once because the instance is already marked disposed.
                    Disconnect();
                }
                catch (TaskCanceledException)
                {
                    Disconnect();
                }
                catch (Exception)
                {
                    Disconnect();
                }
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        protected void InvokePong(byte[] data)
        {
            // Raises OnPong for subclasses. Unlike the Pong branch in OnFrameReady, it does not
            // update LastPong.
            if (this.OnPong != null)
            {
                this.OnPong(this, new ControlArgs(FrameType.Pong, data));
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public virtual async Task FatalError(Exception e)
        {
            // Sends the exception as a topic "4" message, then sets Error, a state from which
            // Disconnect still tears down.
            await this.Send(this.OnOutgoingFrame(new Message(e, "4", "")));
            this._protocolState = ProtocolState.Error;
            await this.Disconnect();
        }

        public abstract string HostResponse { get; }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="handshake"></param>
        /// <returns></returns>
        public virtual async Task<bool> Match(IList<byte> handshake)
        {
            // Matches when the handshake's UTF-8 text contains the runtime class name, read as a
            // regular expression.
            return
                Regex.Match(Encoding.UTF8.GetString(handshake.ToArray()), this.ProtocolIdentifier, RegexOptions.Multiline).Success
                ? await TaskAsyncHelper.True
                : await TaskAsyncHelper.False;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract ILansaRenProtocol NewInstance();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="handshake"></param>
        /// <param name="socketWrapper"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public virtual async Task<ILansaRenProtocol> Resolve(IEnumerable<byte> handshake, ITransport socketWrapper, IConfigurationSetting configuration)
        {
            try
            {
                // Each connection gets a fresh instance from NewInstance, so per-connection state
                // never lives on the prototype. SetUri must precede SetQueryString, which parses
                // the URI it builds.
                var newProtocol = this.NewInstance();
                newProtocol.RawHandshake = handshake.ToArray();
                newProtocol.Transport = socketWrapper;
                newProtocol.ConfigurationSetting = configuration;
                Composable.GetExport<IXLogger>().Verbose("RawHandshake: {h}", Encoding.UTF8.GetString(handshake.ToArray()));
                newProtocol.Handshake = Encoding.UTF8.GetString(handshake.ToArray());

                Composable.GetExport<IXLogger>().Verbose("Protocol - Resolve - Handshake: {h}", newProtocol.Handshake);


                newProtocol.AllowedOrigins = newProtocol.ConfigurationSetting.Origin;

                await newProtocol.SetHeaders();
                await newProtocol.SetUri();
                await newProtocol.SetQueryString();

                return newProtocol;
            }
            catch (Exception e)
            {
                // Any failure goes to the error interceptors and is logged, and null is returned
                // instead of a partly built protocol.
                await this.InvokeErrorInterceptors(e);
                Composable.GetExport<IXLogger>().Error(e, "Protocol - Resolve");
                return null;
            }
        }

        #region enums
        /// <summary>
        /// When a protocol "finishes" it's handshake it's state will change allowing it to read messages so we can move
        /// on to other tasks later.. Switch port, protocol, controller ect..
        /// NOT the same as http 1.1 protocol switch
        /// </summary>
        private enum ProtocolState
        {
            Initalizing,
            Connected,
            Disconnected,
            Error
        }
        #endregion

        /// <summary>
        /// 
        /// </summary>
        public DateTime LastPong { get; protected set; }
    }
}

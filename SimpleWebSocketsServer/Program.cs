/*
 * Sketches a WebSocket-style server in which handlers supply callbacks for connect, error,
 * disconnect and receive events on connection contexts. Registering a handler gives it a reference
 * to the server. The handler's receive callback uses that reference to reach the server's
 * connections and send to them. Main only builds the server and registers one handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimpleWebSocketsServer
{
    class Program
    {
        static void Main(string[] args)
        {
            // Arrange
            SimpleWebSocketsServerImpl webSocketServer = new SimpleWebSocketsServerImpl();

            string endpoint = "test";

            // Create a handler that implements custom events for incoming and outgoing messages
            webSocketServer.AddHandler(new CustomHandler(), endpoint);
        }
    }

    public class MockRawConnection 
    {
        public string Recieve(string message)
        {
            return "";
        }
    }

    internal abstract class Handler<TContextType> : IHandler<TContextType>
    {
        public Action<ContextType> OnConnect 
        { 
            get { return _onConnect; } 
        }
        public Action<ContextType> OnError 
        { 
            get { return _onError; } 
        }
        public Action<ContextType> OnDisconnect 
        { 
            get { return _onDisconnect; } 
        }
        public Action<ContextType> OnRecieve 
        {
            get { return _onRecieve; } 
        }

        /// <summary>
        /// Each callback starts as a no-op lambda, so callers can invoke OnConnect and the rest
        /// without a null check; subclasses replace these fields in their constructors.
        /// </summary>
        protected Action<ContextType> _onConnect        = x => { };
        protected Action<ContextType> _onError          = x => { };
        protected Action<ContextType> _onDisconnect     = x => { };
        protected Action<ContextType> _onRecieve        = x => { };


        public virtual SimpleWebSocketsServerImpl Server { get; set; }
    }

    internal class CustomHandler : Handler<ContextType>
    {
        public CustomHandler()
        {
            // Replies to the sender, then sends to every other connection on the same endpoint,
            // leaving out the sender by its ConnectionId. Server is read only when the callback
            // runs, so AddHandler must have set it by then.
            _onRecieve = x =>
                {
                     x.Send("thanks for the message");

                    Server.Conections
                        .Where(con => con.EndpointName == x.EndpointName)
                        .Where(con => con.ConnectionId != x.ConnectionId)
                        .SendToAll("Handler To All");
                };
        }

        /// <summary>
        /// AddHandler assigns through IHandler, which dispatches to this override, so the value is
        /// stored in this property's own backing field.
        /// </summary>
        public override SimpleWebSocketsServerImpl Server { get; set; }
    }

    public static class Extensions
    {
        /// <summary>
        /// Lazy Where filters passed in, as in CustomHandler, are evaluated here as the loop
        /// enumerates.
        /// </summary>
        public static void SendToAll(this IEnumerable<ConnectionContext> source, string message)
        {
            foreach (var item in source)
            {
                item.Send(message);
            }
        }
    }


    public class ConnectionContext
    {
        public string EndpointName { get; set; }

        /// <summary>
        /// Generated once per instance, so each context keeps one unique id for its lifetime.
        /// </summary>
        private readonly Guid _connectionId = Guid.NewGuid();

        public Guid ConnectionId
        {
            get { return _connectionId; }
        }

        public void Send(string data)
        {

        }
    }

    class ContextType : ConnectionContext
    {

    }

    class SimpleWebSocketsServerImpl
    {
        private readonly List<ConnectionContext> _connections = new List<ConnectionContext>();

        /// <summary>
        /// Links the handler back to this server so its callbacks can reach Conections.
        /// </summary>
        public void AddHandler<TContextType>(IHandler<TContextType> handler, string endpointName)
        {
            handler.Server = this;
        }

        public IEnumerable<ConnectionContext> Conections
        {
            get
            {
                // Returns the live list, so each enumeration sees the connections present at that
                // moment.
                return _connections;
            }
        }
    }

    interface IHandler<T>
    {
        SimpleWebSocketsServerImpl Server { get; set; }
        Action<ContextType> OnConnect { get; }
        Action<ContextType> OnError { get; }
        Action<ContextType> OnDisconnect { get; }
        Action<ContextType> OnRecieve { get; }
    }
}

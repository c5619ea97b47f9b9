/*
 * Pairs a connection event, Open, Close or Connect, with the protocol of that connection.
 */
using SymeVan.Core.Common.Protocol;

namespace SymeVan.Core.Utility.MessageQueue.Interceptors
{
    public class ConnectionInfo
    {
        public ConnectionEvent ConnectionEvent { get; set; }

        public ILansaRenProtocol Protocol { get; set; }
    }

    public enum ConnectionEvent
    {
        Open,
        Close,
        Connect
    }
}

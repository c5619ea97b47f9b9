using System.Threading.Tasks;
using SymeVan.Core.Common.Utility.Logging;
using SymeVan.Core.LansaRen.Helpers;
using SymeVan.Plugin.Framework;

namespace SymeVan.Core.Utility.MessageQueue.Interceptors
{
    /// <summary>
    /// The connection interceptors take a handler, not a protocol, so a protocol's connection
    /// events go to the server's log.
    /// </summary>
    public static class ConnectionInterceptorsQueue
    {
        public static Task Push(ConnectionInfo info)
        {
            Composable.GetExport<IXLogger>().Verbose("Connection {event} {protocol} {context}", info.ConnectionEvent, info.Protocol.ProtocolIdentifier, info.Protocol.ConnectionContext.LogProperties);
            return TaskAsyncHelper.Empty;
        }
    }
}

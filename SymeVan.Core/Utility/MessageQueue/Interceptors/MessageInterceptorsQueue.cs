using System.Threading.Tasks;
using SymeVan.Core.Common.Utility.Logging;
using SymeVan.Core.LansaRen.Helpers;
using SymeVan.Plugin.Framework;

namespace SymeVan.Core.Utility.MessageQueue.Interceptors
{
    /// <summary>
    /// The message interceptors take a handler, not a protocol, so a protocol's messages go to the
    /// server's log.
    /// </summary>
    public static class MessageInterceptorsQueue
    {
        public static Task Push(MessageInfo info)
        {
            Composable.GetExport<IXLogger>().Verbose("Message {direction} {topic} {controller} {data}", info.MessageDirection, info.Message.Topic, info.Message.Controller, info.Message.Data);
            return TaskAsyncHelper.Empty;
        }
    }
}

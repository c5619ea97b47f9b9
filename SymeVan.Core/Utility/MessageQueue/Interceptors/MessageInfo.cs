/*
 * Pairs a message with its direction, In or Out, and with the protocol it travelled under.
 */
using SymeVan.Core.Common.Protocol;
using SymeVan.Core.Common.Socket.Event.Interface;

namespace SymeVan.Core.Utility.MessageQueue.Interceptors
{
    public class MessageInfo
    {
        public IMessage Message { get; set; }

        public MessageDirection MessageDirection { get; set; }

        public ILansaRenProtocol Protocol { get; set; }
    }

    public enum MessageDirection
    {
        In,
        Out
    }
}

/*
 * Sees the text arguments of each message as it arrives or as it is sent, for each socket.
 */
using SymeVan.Core.LansaRen.Event.Interface;
using SymeVan.Core.LansaRen.Interface;

namespace SymeVan.Core.LansaRen.Interceptor
{
    public interface IMessageInterceptor
    {
        void Incomming(IXBaseSocket socket, ITextArgs textArgs);

        void Outgoing(IXBaseSocket socket, ITextArgs textArgs);
    }
}

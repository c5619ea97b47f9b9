/*
 * Told when a client connects after its handshake, and again when it disconnects.
 */
using SymeVan.Core.LansaRen.Interface;

namespace SymeVan.Core.LansaRen.Interceptor
{
    public interface IConnectionInterceptor
    {
        void Connected(IXBaseSocket socket);

        void Disconnected(IXBaseSocket socket);
    }
}

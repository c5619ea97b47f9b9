/*
 * Receives errors: the two-argument form when a socket is known, the one-argument form when the
 * socket is null.
 */
using SymeVan.Core.LansaRen.Event.Arguments;
using SymeVan.Core.LansaRen.Interface;

namespace SymeVan.Core.LansaRen.Interceptor
{
    public interface IErrorInterceptor
    {
        void OnError(IXBaseSocket socket, OnErrorArgs errorArgs);

        void OnError(OnErrorArgs errorArgs);
    }
}

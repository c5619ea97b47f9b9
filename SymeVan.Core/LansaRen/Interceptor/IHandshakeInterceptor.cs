/*
 * Hears whether a socket's handshake under a given protocol completed or was refused as invalid.
 */
using SymeVan.Core.LansaRen.Interface;
using SymeVan.Core.LansaRen.Protocol.Interface;

namespace SymeVan.Core.LansaRen.Interceptor
{
    public interface IHandshakeInterceptor
    {
        void HandshakeCompleted(IXBaseSocket socket, ILansaRenProtocol protocol);

        void HandshakeInvalid(IXBaseSocket socket, ILansaRenProtocol protocol);
    }
}

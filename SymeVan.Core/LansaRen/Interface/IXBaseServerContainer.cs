using System.Threading.Tasks;
using SymeVan.Core.LansaRen.Event.Arguments;
using SymeVan.Core.LansaRen.Event.Interface;
using SymeVan.Core.LansaRen.Protocol.Interface;

namespace SymeVan.Core.LansaRen.Interface
{
    /// <summary>
    /// The server container as the handlers see it: it calls the interceptors.
    /// </summary>
    public interface IXBaseServerContainer
    {
        Task InvokeHandshakeCompletedInterceptorsAsync(IXBaseSocket socket, ILansaRenProtocol protocol);

        Task InvokeHandshakeInvalidInterceptorsAsync(IXBaseSocket socket, ILansaRenProtocol protocol);

        Task InvokeDisconnectedInterceptorsAsync(IXBaseSocket socket);

        Task InvokeMessageInterceptorsAsync(IXBaseSocket socket, ITextArgs message, bool incomming);

        /// <summary>
        /// A null socket calls the interceptors' OnError for errors that have no socket.
        /// </summary>
        Task InvokeErrorInterceptorsAsync(IXBaseSocket socket, OnErrorArgs errorArgs);
    }
}

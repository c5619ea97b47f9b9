using System;
using SymeVan.Core.LansaRen.Interface;
namespace SymeVan.Core.LansaRen.Event.Arguments
{
    /// <summary>
    /// Raised when a client has sent an invalid opening handshake, carrying its handler.
    /// </summary>
    public class OnHandshakeInvalidArgs : EventArgs
    {
        public OnHandshakeInvalidArgs(IXBaseSocket socket)
        {
            this.Socket = socket;
        }

        public IXBaseSocket Socket { get; private set; }
    }
}

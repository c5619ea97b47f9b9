using System;
using SymeVan.Core.LansaRen.Interface;
namespace SymeVan.Core.LansaRen.Event.Arguments
{
    /// <summary>
    /// Raised when a client has sent a valid opening handshake, carrying its handler.
    /// </summary>
    public class OnHandshakeCompleteArgs : EventArgs
    {
        public OnHandshakeCompleteArgs(IXBaseSocket socket)
        {
            this.Socket = socket;
        }

        public IXBaseSocket Socket { get; private set; }
    }
}

/*
 * Event data carrying the socket of a client that has just disconnected.
 */
using System;
using SymeVan.Core.LansaRen.Interface;
namespace SymeVan.Core.LansaRen.Event.Arguments
{
    public class OnDisconnectedArgs : EventArgs
    {        
        public OnDisconnectedArgs(IXBaseSocket socket)
        {
            this.Socket = socket;
        }

        public IXBaseSocket Socket { get; private set; }
    }
}

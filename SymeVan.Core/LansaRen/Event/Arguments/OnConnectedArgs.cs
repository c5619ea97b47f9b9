/*
 * Event data carrying the socket of a client that has just connected.
 */
using System;
using SymeVan.Core.LansaRen.Interface;
namespace SymeVan.Core.LansaRen.Event.Arguments
{
    public class OnConnectedArgs : EventArgs
    {       
        public OnConnectedArgs(IXBaseSocket socket)
        {
            this.Socket = socket;
        }

        public IXBaseSocket Socket { get; private set; }
    }
}

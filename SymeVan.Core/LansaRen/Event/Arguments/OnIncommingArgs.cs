/*
 * Event data for received data; each constructor fills either Data or Bytes, so the other one
 * stays null.
 */
using System;
namespace SymeVan.Core.LansaRen.Event.Arguments
{
    public class OnIncommingArgs : EventArgs
    {
        public OnIncommingArgs(String data)
        {
            this.Data = data;
        }

        public OnIncommingArgs(byte[] data)
        {
            this.Bytes = data;
        }

        public string Data { get; private set; }

        public byte[] Bytes { get; private set; }
    }
}

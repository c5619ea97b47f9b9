using System;
namespace SymeVan.Core.LansaRen.Event.Arguments
{
    /// <summary>
    /// Internal SymeVan Event, OnOutgoingArgs used when a data frame is being sent to the client.
    /// </summary>
    public class OnOutgoingArgs : EventArgs
    {
        /// <summary>
        /// Only one of Data or Bytes is set, depending on the constructor used.
        /// </summary>
        public OnOutgoingArgs(String data)
        {
            this.Data = data;
        }

        public OnOutgoingArgs(byte[] data)
        {
            this.Bytes = data;
        }

        public string Data { get; private set; }

        public byte[] Bytes { get; private set; }
    }
}

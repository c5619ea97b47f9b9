/*
 * Gathers received bytes in one list, created once and emptied by Clear but never replaced, so a
 * caller holding Data keeps seeing the current contents.
 */
using System.Collections.Generic;
using SymeVan.Core.Common.Socket;

namespace SymeVan.Core.Utility.Protocol.Readers
{
    public class ReadState : IReadState
    {
        public ReadState()
        {
            this.Data = new List<byte>();
        }

        public List<byte> Data { get; private set; }

        public void Clear()
        {
            this.Data.Clear();
        }
    }
}

using System.Collections.Generic;

namespace SymeVan.Core.Common.Socket
{
    /// <summary>
    /// The bytes of the frame being read.
    /// </summary>
    public interface IReadState
    {
        List<byte> Data { get; }

        void Clear();
    }
}

using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using SymeVan.Core.LansaRen.Interface;

namespace SymeVan.Core.LansaRen.Protocol.Interface
{
    /// <summary>
    /// A protocol of the first generation: reads the opening request into Fields, answers it and
    /// reads and writes the frames of its handler.
    /// </summary>
    public interface ILansaRenProtocol
    {
        int Version { get; }

        string ProtocolIdentifier { get; }

        IDictionary<string, string> Fields { get; }

        IXBaseSocket Handler { get; set; }

        bool DoHandshake();

        byte[] GetHostResponse();

        WebSocket CreateWebSocket(Stream stream);
    }
}

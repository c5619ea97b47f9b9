using SymeVan.Core.Common.Socket;
using SymeVan.Core.LansaRen.Protocol.Interface;

namespace SymeVan.Core.LansaRen.Interface
{
    /// <summary>
    /// The handler of one client connection, made from the exported handler of its alias.
    /// </summary>
    public interface IXBaseSocket
    {
        SocketWrapper Socket { get; set; }

        ILansaRenProtocol ProtocolInstance { get; set; }

        XNode XNode { get; }

        string Alias { get; }

        bool CorrectHandler { get; }

        void CreateStream();

        void Disconnected();

        IXBaseSocket NewInstance();

        void Send(string data);

        void Send(byte[] data);
    }
}

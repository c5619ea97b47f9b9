/*
 * A disposable connection over a socket. It receives into a buffer at an offset, sends a buffer
 * and reports success, and can decrypt data when the transport encrypts.
 */
using System;
using System.Threading.Tasks;

namespace SymeVan.Core.Common.Socket
{
    public interface ITransport : IDisposable
    {
        System.Net.Sockets.Socket Socket { get; }

        string RemoteIpAddress { get; }

        bool EncryptingTransport { get; }

        byte[] Decrypt(byte[] data);

        Task<int> Receive(byte[] buffer, int offset);

        Task<bool> Send(byte[] buffer);

        void Close();
    }
}

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SymeVan.Core.Common.Socket
{
    /// <summary>
    /// A client's socket, as the handlers and the protocols use it.
    /// </summary>
    public class SocketWrapper : ITransport
    {
        public SocketWrapper(System.Net.Sockets.Socket socket)
        {
            this.Socket = socket;
            // Kept from the start, so it can still be read once the socket is closed.
            this.RemoteIpAddress = ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
        }

        public static implicit operator SocketWrapper(System.Net.Sockets.Socket socket)
        {
            return new SocketWrapper(socket);
        }

        public System.Net.Sockets.Socket Socket { get; private set; }

        public string RemoteIpAddress { get; private set; }

        public bool Connected
        {
            get { return this.Socket.Connected; }
        }

        /// <summary>
        /// Plain TCP: nothing to decrypt.
        /// </summary>
        public bool EncryptingTransport
        {
            get { return false; }
        }

        public byte[] Decrypt(byte[] data)
        {
            return data;
        }

        public Task<int> Receive(byte[] buffer, int offset)
        {
            return this.Socket.ReceiveAsync(new ArraySegment<byte>(buffer, offset, buffer.Length - offset), SocketFlags.None);
        }

        public async Task<bool> Send(byte[] buffer)
        {
            return await this.Socket.SendAsync(new ArraySegment<byte>(buffer), SocketFlags.None) == buffer.Length;
        }

        public void Disconnect(bool reuseSocket)
        {
            this.Socket.Disconnect(reuseSocket);
        }

        public void Close()
        {
            this.Socket.Close();
        }

        public void Dispose()
        {
            this.Socket.Dispose();
        }
    }
}

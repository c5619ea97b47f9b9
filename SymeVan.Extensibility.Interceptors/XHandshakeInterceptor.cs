/*
 * Logs handshake outcomes to the base class's dated file while handshake tracking is on.
 * Successful handshakes record the node id, handler alias and protocol identifier. Invalid
 * handshakes record the remote address instead of the node id. Both callbacks take the same static
 * busy flag before opening the file, so appends from concurrent sockets cannot interleave.
 */
using System;
using System.IO;
using System.Threading;
using SymeVan.Core.LansaRen.Interceptor;
using SymeVan.Core.LansaRen.Interface;
using SymeVan.Core.LansaRen.Protocol.Interface;
using SymeVan.Plugin.Framework.Attributes;

namespace SymeVan.Extensibility.Interceptors
{
    /// <summary>
    /// This is an example of an <see cref="IHandshakeInterceptor"/>.
    /// </summary>
    [Export(typeof(IHandshakeInterceptor))]
    public sealed class XHandshakeInterceptor : XBaseInterceptor, IHandshakeInterceptor
    {
        /// <summary>
        /// Shared by every instance of this class: 0 means the log is free and 1 means it is being
        /// written.
        /// </summary>
        private static int _fileUse;
        /// <summary>
        /// <see cref="IHandshakeInterceptor.HandshakeCompleted"/>
        /// </summary>
        public void HandshakeCompleted(IXBaseSocket socket, ILansaRenProtocol protocol)
        {
            try
            {
                if (!HandshakeTrackingEnabled)
                    return;

                // Takes the flag and tests it in one atomic step; while another writer has it set,
                // the call retries every half second.
                while (Interlocked.Exchange(ref _fileUse, 1) == 1)
                    Thread.Sleep(500);
                using (var sw = new StreamWriter(LogPath + "\\" + FileName, true))
                {
                    sw.WriteLine("HandshakeCompleted: " + DateTime.Now);
                    sw.WriteLine("XNodeId: " + socket.XNode.ClientGuid);
                    sw.WriteLine("Handler: " + socket.Alias);
                    sw.WriteLine("Protocol: " + protocol.ProtocolIdentifier);
                    sw.WriteLine();
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
                // The flag is cleared only after the using block has closed the file, so the next
                // writer opens a file that is already complete.
                _fileUse = 0;
            }
            catch
            {
                // Swallowing the exception keeps a logging failure away from the caller, and
                // clearing the flag stops later calls from spinning forever.
                _fileUse = 0;
            }
        }
        /// <summary>
        /// <see cref="IHandshakeInterceptor.HandshakeInvalid"/>
        /// </summary>
        public void HandshakeInvalid(IXBaseSocket socket, ILansaRenProtocol protocol)
        {
            try
            {
                if (!HandshakeTrackingEnabled)
                    return;

                // The invalid-handshake path waits on the same flag as the completed path because
                // both append to one file.
                while (Interlocked.Exchange(ref _fileUse, 1) == 1)
                    Thread.Sleep(500);
                using (var sw = new StreamWriter(LogPath + "\\" + FileName, true))
                {
                    sw.WriteLine("HandshakeInvalid: " + DateTime.Now);
                    sw.WriteLine("From: " + socket.Socket.RemoteIpAddress);
                    sw.WriteLine("Handler: " + socket.Alias);
                    sw.WriteLine("Protocol: " + protocol.ProtocolIdentifier);
                    sw.WriteLine();
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
                _fileUse = 0;
            }
            catch
            {
                _fileUse = 0;
            }
        }
    }
}

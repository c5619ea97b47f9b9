using System;
using System.IO;
using System.Threading;
using SymeVan.Core.LansaRen.Interceptor;
using SymeVan.Core.LansaRen.Interface;
using SymeVan.Plugin.Framework.Attributes;

namespace SymeVan.Extensibility.Interceptors
{
    /// <summary>
    /// This is an example of an <see cref="IConnectionInterceptor"/>.
    /// </summary>
    [Export(typeof(IConnectionInterceptor))]
    public sealed class XConnectionInterceptor : XBaseInterceptor, IConnectionInterceptor
    {
        /// <summary>
        /// Static, so it is shared by every instance of this class, and Connected and Disconnected
        /// wait on the same flag because they append to the same file.
        /// </summary>
        private static int _fileUse;
        /// <summary>
        /// A new connection is made
        /// </summary>
        /// <param name="socket">The socket responsible for the connection</param>
        public void Connected(IXBaseSocket socket)
        {
            try
            {
                // The flag is copied from the settings at construction, so later changes to the
                // settings do not apply to an existing instance.
                if (!ConnectionTrackingEnabled)
                    return;

                // Polls every 500 ms until the other writer clears the flag, and takes it in the
                // same atomic step.
                while (Interlocked.Exchange(ref _fileUse, 1) == 1)
                    Thread.Sleep(500);
                using (var sw = new StreamWriter(LogPath + "\\" + FileName, true))
                {
                    sw.WriteLine("Connected: " + DateTime.Now);
                    sw.WriteLine("XNodeId: " + socket.XNode.ClientGuid);
                    sw.WriteLine("Handler: " + socket.Alias);
                    sw.WriteLine();
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
                _fileUse = 0;
            }
            catch
            {
                // Clears the flag on any failure so that later calls do not wait forever; the
                // exception itself is discarded and nothing is logged.
                _fileUse = 0;
            }
        }
        /// <summary>
        /// A connection is closed
        /// </summary>
        /// <param name="socket">The socket closing down</param>
        public void Disconnected(IXBaseSocket socket)
        {
            try
            {
                if (!ConnectionTrackingEnabled)
                    return;

                while (Interlocked.Exchange(ref _fileUse, 1) == 1)
                    Thread.Sleep(500);

                using (var sw = new StreamWriter(LogPath + "\\" + FileName, true))
                {
                    sw.WriteLine("Disconnected: " + DateTime.Now);
                    // Unlike Connected, this also records the remote address, so the socket's
                    // Socket must be non-null here or the entry is dropped by the catch.
                    sw.WriteLine("From: " + socket.Socket.RemoteIpAddress);
                    sw.WriteLine("XNodeId: " + socket.XNode.ClientGuid);
                    sw.WriteLine("Handler: " + socket.Alias);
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

/*
 * Appends error reports to the base class's dated log file while error tracking is on. Both
 * OnError overloads share one static busy flag, so writes from any instance of this class happen
 * one at a time. The socket overload adds the remote address, node id and handler alias to the
 * message and exception text.
 */
using System;
using System.IO;
using System.Threading;
using SymeVan.Core.LansaRen.Event.Arguments;
using SymeVan.Core.LansaRen.Interceptor;
using SymeVan.Core.LansaRen.Interface;
using SymeVan.Plugin.Framework.Attributes;

namespace SymeVan.Extensibility.Interceptors
{
    [Export(typeof(IErrorInterceptor))]
    public sealed class XErrorInterceptor : XBaseInterceptor, IErrorInterceptor
    {
        /// <summary>
        /// 0 means free and 1 means a writer holds the file. The flag is static, so it covers every
        /// instance of this class but not the other interceptor classes, which write to their own
        /// folders.
        /// </summary>
        private static int _fileUse;
        /// <summary>
        /// <see cref="IErrorInterceptor"/>
        /// </summary>
        public void OnError(IXBaseSocket socket, OnErrorArgs errorArgs)
        {
            try
            {
                if (!ErrorTrackingEnabled)
                    return;

                // Exchange stores 1 and returns the previous value. A returned 1 means another
                // thread holds the file, so this call sleeps 500 ms and tries again.
                while (Interlocked.Exchange(ref _fileUse, 1) == 1)
                    Thread.Sleep(500);
                using (var sw = new StreamWriter(LogPath + "\\" + FileName, true))
                {
                    sw.WriteLine("Error: " + DateTime.Now);
                    sw.WriteLine("From: " + socket.Socket.RemoteIpAddress);
                    sw.WriteLine("XNodeId: " + socket.XNode.ClientGuid);
                    sw.WriteLine("Handler: " + socket.Alias);
                    sw.WriteLine("Message: " + errorArgs.Message);
                    sw.WriteLine("Exception: " + errorArgs.Exception);
                    sw.WriteLine();
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
                _fileUse = 0;
            }
            catch
            {
                // Any exception, whether from a member reached through the socket or from file
                // I/O, is swallowed here, and the flag is cleared so that later writers are not
                // left waiting forever.
                _fileUse = 0;
            }
        }
        /// <summary>
        /// <see cref="IErrorInterceptor"/>
        /// </summary>
        public void OnError(OnErrorArgs errorArgs)
        {
            try
            {
                // Returning here skips the catch and never takes the flag, so disabled tracking
                // leaves the file untouched.
                if (!ErrorTrackingEnabled)
                    return;

                while (Interlocked.Exchange(ref _fileUse, 1) == 1)
                    Thread.Sleep(500);
                using (var sw = new StreamWriter(LogPath + "\\" + FileName, true))
                {
                    sw.WriteLine("Error: " + DateTime.Now);
                    sw.WriteLine("Message: " + errorArgs.Message);
                    sw.WriteLine("Exception: " + errorArgs.Exception);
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

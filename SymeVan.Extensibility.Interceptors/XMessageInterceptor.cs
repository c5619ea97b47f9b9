/*
 * Records incoming and outgoing messages, each with its event and data, while message tracking is
 * on. Each direction has its own file and its own static busy flag, so a slow incoming write never
 * holds up an outgoing one. Within a direction, every instance of this class waits on the same
 * flag before appending and clears it afterwards, including after a failure.
 */
using System;
using System.IO;
using System.Threading;
using SymeVan.Core.LansaRen.Event.Interface;
using SymeVan.Core.LansaRen.Interceptor;
using SymeVan.Core.LansaRen.Interface;
using SymeVan.Plugin.Framework.Attributes;

namespace SymeVan.Extensibility.Interceptors
{
    /// <summary>
    /// This is an example of an <see cref="IMessageInterceptor"/>.
    /// </summary>
    [Export(typeof(IMessageInterceptor))]
    public sealed class XMessageInterceptor : XBaseInterceptor, IMessageInterceptor
    {
        /// <summary>
        /// Separate flags match the separate files: 0 means free and 1 means held, shared across
        /// all instances.
        /// </summary>
        private static int _inFileUse;
        private static int _outFileUse;

        private readonly string _inFileName;
        private readonly string _outFileName;

        public XMessageInterceptor()
        {
            // The base constructor has already run at this point, so InterceptorName is set. Each
            // name is the interceptor name, then the construction date, then a direction suffix.
            _inFileName = InterceptorName + DateTime.Now.ToString("yyyy-MM-dd") + "_Incomming.log";
            _outFileName = InterceptorName + DateTime.Now.ToString("yyyy-MM-dd") + "_Outgoing.log";
        }

        /// <summary>
        /// <see cref="IMessageInterceptor.Incomming"/>
        /// </summary>
        public void Incomming(IXBaseSocket socket, ITextArgs textArgs)
        {
            try
            {
                if (!MessageTrackingEnabled)
                    return;

                // If the incoming flag is already 1, this call sleeps 500 ms and tries again;
                // outgoing writers are unaffected.
                while (Interlocked.Exchange(ref _inFileUse, 1) == 1)
                    Thread.Sleep(500);
                using (var sw = new StreamWriter(LogPath + "\\" + _inFileName, true))
                {
                    sw.WriteLine("Incomming: " + DateTime.Now);
                    sw.WriteLine("XNodeId: " + socket.XNode.ClientGuid);
                    sw.WriteLine("Handler: " + socket.Alias);
                    sw.WriteLine("Event: " + textArgs.@event);
                    sw.WriteLine("Data: " + textArgs.data);
                    sw.WriteLine();
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
                // The flag is cleared after the file has been closed, so the next incoming writer
                // finds it released.
                _inFileUse = 0;
            }
            catch
            {
                // The exception is swallowed so that logging never breaks message handling, and
                // the flag is cleared so that later incoming calls can proceed.
                _inFileUse = 0;
            }
        }
        /// <summary>
        /// <see cref="IMessageInterceptor.Outgoing"/>
        /// </summary>
        public void Outgoing(IXBaseSocket socket, ITextArgs textArgs)
        {
            try
            {
                if (!MessageTrackingEnabled)
                    return;

                // This waits on the outgoing flag only, matching the outgoing file opened below.
                while (Interlocked.Exchange(ref _outFileUse, 1) == 1)
                    Thread.Sleep(500);
                using (var sw = new StreamWriter(LogPath + "\\" + _outFileName, true))
                {
                    sw.WriteLine("Outgoing: " + DateTime.Now);
                    sw.WriteLine("From: " + socket.Socket.RemoteIpAddress);
                    sw.WriteLine("XNodeId: " + socket.XNode.ClientGuid);
                    sw.WriteLine("Handler: " + socket.Alias);
                    sw.WriteLine("Event: " + textArgs.@event);
                    sw.WriteLine("Data: " + textArgs.data);
                    sw.WriteLine();
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
                _outFileUse = 0;
            }
            catch
            {
                _outFileUse = 0;
            }
        }
    }
}

using System;
using System.Threading;
using SymeVan.Core.Common.Socket;
using SymeVan.Core.LansaRen.CommunicationExtender.XBaseServerContainer;
using SymeVan.Plugin.Framework;

namespace SymeVan.Server
{
    /// <summary>
    /// Starts the server container of the core's composition and serves until stopped.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Composable.GetExport<ISymeVanServerContainer>().Start();
            Console.WriteLine("SymeVan server listening on " + ConfigurationLoader.ConfigurationSettings.Uri);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

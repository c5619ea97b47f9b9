using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SymeVan.Core.Common.Socket;
using SymeVan.Core.LansaRen.CommunicationExtender.XBaseServerContainer;
using SymeVan.Plugin.Framework;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SymeVan.Tests
{
    /// <summary>
    /// One server container for all tests, started as the program starts it, on the location of
    /// tests/App.config, under a culture whose short date holds "/", which the log names must not take.
    /// </summary>
    public static class TestServer
    {
        static TestServer()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Composable.GetExport<ISymeVanServerContainer>().Start();
        }

        public static Uri Location
        {
            get { return ConfigurationLoader.ConfigurationSettings.Uri; }
        }

        public static async Task<ClientWebSocket> Connect(string path)
        {
            var client = new ClientWebSocket();
            await client.ConnectAsync(new Uri(Location, path), Timeout());
            return client;
        }

        public static Task Send(ClientWebSocket client, string text)
        {
            return client.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, Timeout());
        }

        public static async Task<byte[]> Receive(ClientWebSocket client)
        {
            var buffer = new byte[8192];
            var result = await client.ReceiveAsync(new ArraySegment<byte>(buffer), Timeout());
            return buffer[..result.Count];
        }

        /// <summary>
        /// Sends an opening request and returns all the server answers until it closes or is
        /// silent for a second.
        /// </summary>
        public static string Raw(string path, string headers)
        {
            using (var client = new TcpClient(Location.Host, Location.Port))
            {
                var request = "GET " + path + " HTTP/1.1\r\nHost: " + Location.Authority + "\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\n" + headers + "\r\n";
                client.GetStream().Write(Encoding.ASCII.GetBytes(request));
                return ReadUntilSilent(client.Client);
            }
        }

        public static string ReadUntilSilent(Socket socket)
        {
            socket.ReceiveTimeout = 1000;
            var answer = new MemoryStream();
            var buffer = new byte[1024];
            try
            {
                int read;
                while ((read = socket.Receive(buffer)) > 0)
                    answer.Write(buffer, 0, read);
                answer.Write(Encoding.ASCII.GetBytes("<closed>"));
            }
            catch (SocketException)
            {
            }
            return Encoding.UTF8.GetString(answer.ToArray());
        }

        /// <summary>
        /// The text of an interceptor's log, waiting up to five seconds for it to hold the text given.
        /// </summary>
        public static string Log(string interceptor, string suffix, string waitFor)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Plugins", "Log\\" + interceptor + "\\" + interceptor + DateTime.Now.ToString("yyyy-MM-dd") + suffix + ".log");
            var text = string.Empty;
            for (var i = 0; i < 50 && !text.Contains(waitFor); i++)
            {
                Thread.Sleep(100);
                text = File.Exists(path) ? File.ReadAllText(path) : string.Empty;
            }
            return text;
        }

        public static CancellationToken Timeout()
        {
            return new CancellationTokenSource(5000).Token;
        }
    }
}

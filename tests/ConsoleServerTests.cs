/*
 * Checks the simple server's handler wiring, then drives the console server end to end. Its Main
 * runs on a background thread, a client retries its connection until the server listens, and each
 * sent text is compared with the reply.
 */
using System;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SimpleWebSocketsServer;
using Xunit;

namespace SymeVan.Tests
{
    public class ConsoleServerTests
    {
        [Fact]
        public void SimpleServerLinksItsHandler()
        {
            var server = new SimpleWebSocketsServerImpl();
            var handler = new CustomHandler();
            server.AddHandler(handler, "test");
            Assert.Same(server, handler.Server);
            Assert.Empty(server.Conections);
        }

        [Fact]
        public async Task ConsoleServerReflectsPointsAndLeavesOtherTextUnanswered()
        {
            // Main is private and static, so it is found by reflection with non-public binding
            // flags and given an empty argument array.
            var main = Assembly.Load("WebSocketsConsoleServer").GetType("WebSocketsConsoleServer.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // A background thread, so the server does not keep the test process alive once the
            // tests end.
            new Thread(() => main.Invoke(null, new object[] { new string[0] })) { IsBackground = true }.Start();
            var client = new ClientWebSocket();
            // A ClientWebSocket cannot connect again after a failed attempt, so each failure makes
            // a new one. The filter catches attempts 0 to 49, about five seconds at 100 ms each,
            // and the exception from attempt 50 fails the test.
            for (var i = 0; client.State != WebSocketState.Open; i++)
            {
                try
                {
                    await client.ConnectAsync(new Uri("ws://127.0.0.1:12345/"), TestServer.Timeout());
                }
                catch (WebSocketException) when (i < 50)
                {
                    client = new ClientWebSocket();
                    await Task.Delay(100);
                }
            }
            // Each pair is a text and its expected reply, where null means no reply is awaited. If
            // "hello" were answered, the next Receive would read that answer and the third check
            // would fail.
            foreach (var (text, answer) in new[] { ("Reflect (150,20)", "250,20"), ("hello", null), ("Reflect (10, 5)", "390,5") })
            {
                await TestServer.Send(client, text);
                if (answer != null)
                    Assert.Equal(answer, Encoding.UTF8.GetString(await TestServer.Receive(client)));
            }
        }
    }
}

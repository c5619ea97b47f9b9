using System;
using System.Net.WebSockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SymeVan.Core.LansaRen.CommunicationExtender.XBaseServerContainer;
using SymeVan.Core.Utility.MessageQueue.Interceptors;
using Xunit;

namespace SymeVan.Tests
{
    public class InterceptorTests
    {
        [Fact]
        public async Task AConnectionIsLoggedFromHandshakeToDisconnect()
        {
            var data = Guid.NewGuid().ToString();
            using (var client = await TestServer.Connect("/GenericText"))
            {
                await TestServer.Send(client, "{\"event\":\"say\",\"data\":\"" + data + "\"}");
                await TestServer.Receive(client);
                await client.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, TestServer.Timeout());
            }
            var incomming = TestServer.Log("XMessageInterceptor", "_Incomming", data);
            var node = Regex.Match(incomming, "XNodeId: (\\S+)\\s+Handler: GenericText\\s+Event: say\\s+Data: " + data).Groups[1].Value;
            Assert.NotEmpty(node);
            Assert.Contains("XNodeId: " + node + "\nHandler: GenericText\nEvent: say\nData: " + data, TestServer.Log("XMessageInterceptor", "_Outgoing", data));
            Assert.Contains("XNodeId: " + node + "\nHandler: GenericText\nProtocol: RFC6455", TestServer.Log("XHandshakeInterceptor", string.Empty, node));
            var connections = TestServer.Log("XConnectionInterceptor", string.Empty, "127.0.0.1\nXNodeId: " + node);
            Assert.Matches("Connected: .*\nXNodeId: " + node + "\nHandler: GenericText", connections);
            Assert.Matches("Disconnected: .*\nFrom: 127.0.0.1\nXNodeId: " + node + "\nHandler: GenericText", connections);
        }

        [Fact]
        public void ARefusedOriginIsLoggedAsAnInvalidHandshake()
        {
            var alias = "Refused" + Guid.NewGuid().ToString("N");
            // Gated by the handshake switch alone: the message switch is off meanwhile.
            ConfigurationLoader.ConfigurationSettings.MessageInterceptorsOn = false;
            ConfigurationLoader.ConfigurationSettings.Origin.Remove("*");
            try
            {
                TestServer.Raw("/" + alias, "Sec-WebSocket-Version: 13\r\nOrigin: http://other.example\r\n");
            }
            finally
            {
                ConfigurationLoader.ConfigurationSettings.Origin.Add("*");
                ConfigurationLoader.ConfigurationSettings.MessageInterceptorsOn = true;
            }
            Assert.Matches("HandshakeInvalid: .*\nFrom: 127.0.0.1\nHandler: " + alias + "\nProtocol: RFC6455", TestServer.Log("XHandshakeInterceptor", string.Empty, alias));
        }

        [Fact]
        public async Task AFailedMessageIsLoggedWithItsException()
        {
            var data = Guid.NewGuid().ToString();
            using (var client = await TestServer.Connect("/GenericText"))
            {
                await TestServer.Send(client, "{\"data\":\"" + data + "\"}");
                await TestServer.Receive(client);
            }
            var errors = TestServer.Log("XErrorInterceptor", string.Empty, data);
            Assert.Matches("Message: The message could not be handled: .*" + data + ".*\nException: Microsoft.CSharp.RuntimeBinder.RuntimeBinderException", errors);
        }

        [Fact]
        public async Task AnErrorWithoutASocketReachesTheErrorLog()
        {
            var message = Guid.NewGuid().ToString();
            Assert.NotNull(TestServer.Location);
            await ErrorInterceptorsQueue.Push(new InvalidOperationException(message));
            Assert.Contains("Message: " + message + "\nException: System.InvalidOperationException", TestServer.Log("XErrorInterceptor", string.Empty, message));
        }

        [Fact]
        public void ASwitchedOffLogGetsNothing()
        {
            var alias = "Off" + Guid.NewGuid().ToString("N");
            ConfigurationLoader.ConfigurationSettings.HandshakeInterceptorsOn = false;
            try
            {
                TestServer.Raw("/" + alias, "Sec-WebSocket-Version: 13\r\n");
                // The connection log, still on, is written after the handshake log would be.
                Assert.Contains("Handler: " + alias, TestServer.Log("XConnectionInterceptor", string.Empty, "Handler: " + alias));
            }
            finally
            {
                ConfigurationLoader.ConfigurationSettings.HandshakeInterceptorsOn = true;
            }
            Assert.DoesNotContain(alias, TestServer.Log("XHandshakeInterceptor", string.Empty, string.Empty));
        }
    }
}

/*
 * Checks what the logging interceptors write about the shared test server, reading it back with
 * TestServer.Log by interceptor name and a marker. Each test tags its traffic with a fresh Guid or
 * alias, so it finds its own entries among those of other tests running on the same server.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SymeVan.Core.LansaRen;
using SymeVan.Core.LansaRen.CommunicationExtender.XBaseServerContainer;
using SymeVan.Core.LansaRen.Interceptor;
using SymeVan.Core.Plugin.MEF;
using SymeVan.Core.Utility.Protocol;
using SymeVan.Core.Utility.MessageQueue.Interceptors;
using Xunit;

namespace SymeVan.Tests
{
    public class InterceptorTests
    {
        [Fact]
        public async Task AConnectionIsLoggedFromHandshakeToDisconnect()
        {
            // A fresh Guid as the data makes this run's log entries unique.
            var data = Guid.NewGuid().ToString();
            using (var client = await TestServer.Connect("/GenericText"))
            {
                // Carries both event and data, so it reads as a LansaRenEvent and reaches the
                // message interceptors.
                await TestServer.Send(client, "{\"event\":\"say\",\"data\":\"" + data + "\"}");
                // Awaiting the reply makes sure the message was handled, and the outgoing entry
                // logged, before the close.
                await TestServer.Receive(client);
                await client.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, TestServer.Timeout());
            }
            var incomming = TestServer.Log("XMessageInterceptor", "_Incomming", data);
            // The XNodeId comes from the incoming entry and must then appear in the outgoing,
            // handshake and connection entries, which ties them all to one connection.
            var node = Regex.Match(incomming, "XNodeId: (\\S+)\\s+Handler: GenericText\\s+Event: say\\s+Data: " + data).Groups[1].Value;
            Assert.NotEmpty(node);
            Assert.Contains("XNodeId: " + node + "\nHandler: GenericText\nEvent: say\nData: " + data, TestServer.Log("XMessageInterceptor", "_Outgoing", data));
            Assert.Contains("XNodeId: " + node + "\nHandler: GenericText\nProtocol: RFC6455", TestServer.Log("XHandshakeInterceptor", string.Empty, node));
            var connections = TestServer.Log("XConnectionInterceptor", string.Empty, "127.0.0.1\nXNodeId: " + node);
            Assert.Matches("Connected: .*\nXNodeId: " + node + "\nHandler: GenericText", connections);
            // Disconnected follows the client's close frame, which Read answers before it reports
            // the disconnect.
            Assert.Matches("Disconnected: .*\nFrom: 127.0.0.1\nXNodeId: " + node + "\nHandler: GenericText", connections);
        }

        [Fact]
        public void ARefusedOriginIsLoggedAsAnInvalidHandshake()
        {
            var alias = "Refused" + Guid.NewGuid().ToString("N");
            // Origin is the shared live set, so removing the wildcard refuses other origins for
            // every test until the finally block restores it.
            ConfigurationLoader.ConfigurationSettings.Origin.Remove("*");
            try
            {
                // A raw request with version 13 and an origin outside the set should be refused as
                // an invalid handshake.
                TestServer.Raw("/" + alias, "Sec-WebSocket-Version: 13\r\nOrigin: http://other.example\r\n");
            }
            finally
            {
                ConfigurationLoader.ConfigurationSettings.Origin.Add("*");
            }
            // The unique alias shows up as the handler name, since LansaRenFactory.Create gives an
            // unknown alias to a plain XBaseSocket.
            Assert.Matches("HandshakeInvalid: .*\nFrom: 127.0.0.1\nHandler: " + alias + "\nProtocol: RFC6455", TestServer.Log("XHandshakeInterceptor", string.Empty, alias));
        }

        [Fact]
        public async Task AFailedMessageIsLoggedWithItsException()
        {
            var data = Guid.NewGuid().ToString();
            using (var client = await TestServer.Connect("/GenericText"))
            {
                // Lacks the event field, so reading it as a LansaRenEvent throws
                // RuntimeBinderException, which Incomming turns into an error that quotes the
                // data.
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
            // An exception pushed with no socket should reach the error log with its message and
            // its type.
            await ErrorInterceptorsQueue.Push(new InvalidOperationException(message));
            Assert.Contains("Message: " + message + "\nException: System.InvalidOperationException", TestServer.Log("XErrorInterceptor", string.Empty, message));
        }

        [Fact]
        public void TheHandshakeLogFollowsItsOwnSwitchAlone()
        {
            var settings = ConfigurationLoader.ConfigurationSettings;
            var aliases = new List<string>();
            using (var client = new TcpClient(TestServer.Location.Host, TestServer.Location.Port))
            {
                // The first pass turns the handshake log off and the message log on, and the
                // second does the reverse; only the second alias should be logged.
                foreach (var on in new[] { false, true })
                {
                    settings.HandshakeInterceptorsOn = on;
                    settings.MessageInterceptorsOn = !on;
                    try
                    {
                        // An interceptor reads the switches when made: a composition of its own makes a new one.
                        var interceptor = new CompositionContainer(Composable.AggrCatalog).GetExportedValue<IHandshakeInterceptor>();
                        aliases.Add("Switch" + Guid.NewGuid().ToString("N"));
                        // aliases[^1] is the alias just added. The socket is built directly and
                        // never handshaken; it carries only the alias and the client's socket for
                        // the log.
                        interceptor.HandshakeInvalid(new XBaseSocket { Alias = aliases[^1], Socket = client.Client }, new Rfc6455Protocol(string.Empty, new List<string>()));
                    }
                    finally
                    {
                        // Both switches go back on even if a pass throws, because the settings are
                        // shared by every test.
                        settings.HandshakeInterceptorsOn = settings.MessageInterceptorsOn = true;
                    }
                }
            }
            var log = TestServer.Log("XHandshakeInterceptor", string.Empty, aliases[1]);
            // The pass with the handshake switch off must leave nothing, which shows the handshake
            // log ignores the message switch.
            Assert.DoesNotContain(aliases[0], log);
            Assert.Contains("Handler: " + aliases[1], log);
        }
    }
}

/*
 * End-to-end tests against the shared TestServer and the server's supporting pieces. Web-socket
 * clients on /GenericText and /GenericBinary check that a message is relayed to every connected
 * client, the sender included. Raw handshakes check version and origin handling and a path with no
 * handler. Separate tests cover LansaRenEvent's JSON form, the Json helpers, Singleton's
 * constructor rule, plug-in discovery through Composable, and closing a socket the client reset
 * mid-handshake.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using SymeVan.Core;
using SymeVan.Core.LansaRen;
using SymeVan.Core.LansaRen.CommunicationExtender.XBaseServerContainer;
using SymeVan.Core.LansaRen.Event;
using SymeVan.Core.LansaRen.Interface;
using SymeVan.Core.LansaRen.Protocol;
using SymeVan.Core.Plugin.MEF;
using SymeVan.Core.Utility.Serialization;
using Xunit;

namespace SymeVan.Tests
{
    public class ServerTests
    {
        [Fact]
        public void ServerListensOnItsLocation()
        {
            using (var client = new TcpClient(TestServer.Location.Host, TestServer.Location.Port))
                Assert.True(client.Connected);
        }

        [Fact]
        public async Task GenericTextRelaysATextToEveryClient()
        {
            using (var a = await TestServer.Connect("/GenericText"))
            using (var b = await TestServer.Connect("/GenericText"))
            {
                // Gives the server time to register both connections before sending, or the relay
                // could miss the second client.
                await Task.Delay(100);
                await TestServer.Send(b, "hello");
                Assert.Equal("hello", System.Text.Encoding.UTF8.GetString(await TestServer.Receive(a)));
                // The sender receives its own message as well, so relaying goes to every client
                // and not just to the others.
                Assert.Equal("hello", System.Text.Encoding.UTF8.GetString(await TestServer.Receive(b)));
            }
        }

        [Fact]
        public async Task GenericBinaryRelaysBytesToEveryClient()
        {
            using (var a = await TestServer.Connect("/GenericBinary"))
            using (var b = await TestServer.Connect("/GenericBinary"))
            {
                await Task.Delay(100);
                // The bytes include 0x00 and 0xFF, the marker bytes of the internal framing, and
                // must come back unchanged in a binary message.
                var bytes = new byte[] { 0, 1, 255 };
                await a.SendAsync(bytes, WebSocketMessageType.Binary, true, TestServer.Timeout());
                Assert.Equal(bytes, await TestServer.Receive(a));
                Assert.Equal(bytes, await TestServer.Receive(b));
            }
        }

        [Fact]
        public void AnUnknownVersionGetsBadRequestListingVersion13()
        {
            // Version 8 is refused; the 400 answer must tell the client that 13 is the supported
            // version.
            var answer = TestServer.Raw("/GenericText", "Sec-WebSocket-Version: 8\r\n");
            Assert.StartsWith("HTTP/1.1 400 Bad Request", answer);
            Assert.Contains("Sec-WebSocket-Version: 13", answer);
        }

        [Fact]
        public void APathThatNamesNoHandlerIsClosedAfterTheHandshake()
        {
            // The handshake itself succeeds with 101; the connection is closed only afterwards,
            // because no handler matches the path.
            var answer = TestServer.Raw("/Nothing", "Sec-WebSocket-Version: 13\r\n");
            Assert.StartsWith("HTTP/1.1 101", answer);
            Assert.EndsWith("<closed>", answer);
        }

        [Fact]
        public async Task AMessageWithoutEventSendsOnErrorToTheClients()
        {
            using (var a = await TestServer.Connect("/GenericText"))
            using (var b = await TestServer.Connect("/GenericText"))
            {
                await Task.Delay(100);
                // JSON with data but no event field cannot be dispatched; the failure is broadcast
                // as an OnError event to every client, not only to the sender.
                await TestServer.Send(a, "{\"data\":\"x\"}");
                foreach (var client in new[] { a, b })
                {
                    var error = new LansaRenEvent(System.Text.Encoding.UTF8.GetString(await TestServer.Receive(client)));
                    Assert.Equal("OnError", error.Event);
                    Assert.Contains("The message could not be handled", error.Data);
                    // This text is the dynamic binder's message, so the handler reads the event
                    // through a dynamic member that came back null.
                    Assert.Contains("Cannot perform runtime binding on a null reference", error.Data);
                }
            }
        }

        [Fact]
        public void AnOriginOutsideTheAllowedListGetsNoHandshake()
        {
            var origins = ConfigurationLoader.ConfigurationSettings.Origin;
            // The origin list is shared configuration, so this test changes it for the whole
            // server while it runs.
            origins.Clear();
            origins.Add("http://allowed.example");
            try
            {
                Assert.DoesNotContain("101", TestServer.Raw("/GenericText", "Sec-WebSocket-Version: 13\r\nOrigin: http://other.example\r\n"));
                Assert.StartsWith("HTTP/1.1 101", TestServer.Raw("/GenericText", "Sec-WebSocket-Version: 13\r\nOrigin: http://allowed.example\r\n"));
            }
            finally
            {
                // Restores the wildcard so the other tests, which send no or arbitrary origins,
                // still complete the handshake.
                origins.Clear();
                origins.Add("*");
            }
        }

        [Fact]
        public void LansaRenEventReadsAndWritesEventAndData()
        {
            var read = new LansaRenEvent("{\"event\":\"tick\",\"data\":\"5\"}");
            Assert.Equal(("tick", "5"), (read.Event, read.Data));
            // Text that is not JSON leaves Event null instead of throwing.
            Assert.Null(new LansaRenEvent("no json").Event);
            // JSON with an event but no data does throw.
            Assert.ThrowsAny<Exception>(() => new LansaRenEvent("{\"event\":\"tick\"}"));
            // The generic constructor takes data first, then event; data is written first, and an
            // int stays unquoted.
            Assert.Equal("{\"data\":5,\"event\":\"tick\"}", new LansaRenEvent<int>(5, "tick").ToString());
            // The non-generic constructor takes event first, then data, yet writes the same field
            // order with data as a quoted string.
            Assert.Equal("{\"data\":\"5\",\"event\":\"tick\"}", new LansaRenEvent("tick", "5").ToString());
        }

        [Fact]
        public void JsonReadsBackWhatItWrites()
        {
            var json = Json.Serialize(new LansaRenEvent<string>("d", "e"));
            var back = json.DeSerialize<LansaRenEvent<string>>();
            Assert.Equal(("e", "d"), (back.Event, back.Data));
            // GetObject on a Type deserializes to that runtime type and returns it as object,
            // hence the cast.
            Assert.Equal("e", ((LansaRenEvent<string>)typeof(LansaRenEvent<string>).GetObject(json)).Event);
        }

        [Fact]
        public void SingletonRefusesATypeWithAPublicConstructor()
        {
            // Reading Instance fails for a type with a public constructor, while a
            // private-constructor type yields one shared instance.
            Assert.ThrowsAny<Exception>(() => Singleton<PublicConstructor>.Instance);
            Assert.Same(Singleton<PrivateConstructor>.Instance, Singleton<PrivateConstructor>.Instance);
        }

        [Fact]
        public void ComposableFindsPlugInsInSubFoldersOfTheCatalog()
        {
            // The tests' build puts each plug-in into a sub-folder of Plugins/.
            Assert.Contains(Composable.AggregateCatalogs, path => path.EndsWith("SymeVan.Extensibility.Handlers"));
            Assert.Contains(Composable.AggrCatalog.Parts, part => part.ToString().Contains("GenericText"));
        }

        [Fact]
        public void ComposableSharesOnePartAcrossObjectsAndThrowsWhatFailsToCompose()
        {
            var a = new XBaseSocket();
            // Both XBaseSocket objects receive the same exported parts, so container and factory
            // are shared rather than made per object.
            Assert.Same(SymeVan.Plugin.Framework.Composable.GetExport<IXBaseServerContainer>(), a.XBaseServerContainer);
            Assert.Same(a.LansaRenFactory, new XBaseSocket().LansaRenFactory);
            // The constructor throws straight away, which shows composition runs when a Composable
            // is constructed.
            Assert.ThrowsAny<CompositionException>(() => new Unsatisfied());
        }

        [Fact]
        public void AClientResetDuringTheHandshakeIsClosedWithoutHarm()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient();
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            var socket = listener.AcceptSocket();
            listener.Stop();
            // With lingering on and a zero timeout, Close sends a TCP reset instead of a normal
            // shutdown, so the handshake reads from a reset connection.
            client.Client.LingerState = new LingerOption(true, 0);
            client.Client.Close();
            new ProtocolHandshakeHandler("*", TestServer.Location.ToString()).Shake(socket);
            // Polls for up to 5000 ms until the handler has closed the server-side socket.
            Assert.True(SpinWait.SpinUntil(() => socket.SafeHandle.IsClosed, 5000));
        }

        /// <summary>
        /// Imports an IDisposable that no part exports, so composing it must fail.
        /// </summary>
        public class Unsatisfied : Composable
        {
            [Import]
            public IDisposable Missing { get; set; }
        }

        /// <summary>
        /// Has a public constructor, which Singleton refuses.
        /// </summary>
        public class PublicConstructor
        {
        }

        /// <summary>
        /// Only a private constructor, the form Singleton accepts.
        /// </summary>
        public class PrivateConstructor
        {
            private PrivateConstructor()
            {
            }
        }
    }
}

/*
 * Tests the server's wire protocols from outside: the internal protocol over a live TCP
 * connection, a protocol resolved directly from an accepted socket, a minimal web-socket protocol
 * subclass, and the message proxy. Messages travel as JSON wrapped between a 0x00 start byte and a
 * 0xFF end byte. Frame builds such a frame from a topic and controller. ReadMessage takes one back
 * off a socket. The second test drives a protocol instance by calling ReceiveData itself and reads
 * the replies from the client end of a loopback pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SymeVan.Core.Common.Protocol;
using SymeVan.Core.Common.Socket;
using SymeVan.Core.Common.Socket.Event.Arguments;
using SymeVan.Core.LansaRen.CommunicationExtender.XBaseServerContainer;
using SymeVan.Core.LansaRen.Model;
using SymeVan.Core.Utility.Protocol.FrameBuilders;
using SymeVan.Core.Utility.Serialization;
using SymeVan.Plugin.Framework;
using SymeVan.Protocol;
using Xunit;

namespace SymeVan.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Sent first, or handed to Resolve, to pick the internal protocol; the tests only compare
        /// it and never parse it.
        /// </summary>
        private const string InternalOpening = "f15ea300-0e56-4114-9bd2-8ca77bd80b7a";

        [Fact]
        public void TheInternalProtocolAnswersItsOpeningThenTheLicenceCheckRefuses()
        {
            using (var client = new TcpClient(TestServer.Location.Host, TestServer.Location.Port))
            {
                client.Client.Send(Encoding.UTF8.GetBytes(InternalOpening));
                // The reply is the opening itself inside the start and end markers that
                // ReadMessage strips, so the handshake is an echo.
                Assert.Equal("\0" + InternalOpening + "\uFFFD", TestServer.ReadUntilSilent(client.Client));
                // Refused by the licence check: the connection is not read further.
                client.Client.Send(Frame("7", string.Empty));
                // An empty string means nothing more came back before the socket went quiet.
                Assert.Equal(string.Empty, TestServer.ReadUntilSilent(client.Client));
            }
        }

        [Fact]
        public async Task BehindTheLicenceCheckPingsAreAnsweredAndUnknownControllersDropped()
        {
            // Port 0 lets the system choose a free port, which LocalEndpoint then reports to the
            // client.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var client = new TcpClient())
            {
                client.Connect((IPEndPoint)listener.LocalEndpoint);
                var template = Composable.GetExport<ILansaRenProtocol>();
                // The exported protocol acts as a template: Resolve receives the opening bytes and
                // the server side of the accepted socket, and returns the instance under test.
                var protocol = (LansaRenProtocol)await template.Resolve(Encoding.UTF8.GetBytes(InternalOpening), (SocketWrapper)listener.AcceptSocket(), ConfigurationLoader.ConfigurationSettings);
                // Stopping the listener only ends accepting; the socket already accepted stays
                // open for the protocol.
                listener.Stop();
                await protocol.Receive();
                var disconnected = 0;
                protocol.OnDisconnected += (sender, e) => disconnected++;

                await protocol.ReceiveData(new ArraySegment<byte>(Frame("7", string.Empty)));
                Assert.Equal("8", ReadMessage(client.Client).Topic);
                // A frame naming an unknown controller gets no reply, and the following ping must
                // still be answered, proving the connection survived it.
                await protocol.ReceiveData(new ArraySegment<byte>(Frame("5", "NoSuchController")));
                await protocol.ReceiveData(new ArraySegment<byte>(Frame("7", string.Empty)));
                Assert.Equal("8", ReadMessage(client.Client).Topic);

                await protocol.Disconnect(false);
                // A second Disconnect must not raise OnDisconnected again, so the counter stays at
                // 1.
                await protocol.Disconnect(false);
                Assert.Equal(1, disconnected);
                Assert.Equal("<closed>", TestServer.ReadUntilSilent(client.Client));
            }
        }

        [Fact]
        public async Task AWebSocketProtocolReadsItsRequestAndValidatesOrigins()
        {
            var request = "GET /chat?x=1 HTTP/1.1\r\nHost: " + TestServer.Location.Authority + "\r\nOrigin: http://a.example.com\r\n\r\n";
            // No socket is passed, so only request parsing is exercised; AuthorsProtocol supplies
            // the fixed 101 reply.
            var protocol = (AuthorsProtocol)await new AuthorsProtocol().Resolve(Encoding.UTF8.GetBytes(request), null, ConfigurationLoader.ConfigurationSettings);
            Assert.Equal("http://a.example.com", protocol.ConnectionContext.Headers.Get("origin"));
            Assert.Equal(new Uri("http://a.example.com/chat?x=1"), protocol.ConnectionContext.RequestUri);
            Assert.Equal("1", protocol.ConnectionContext.QueryString.Get("x"));

            // A bare wildcard, a subdomain wildcard and an exact match must each accept the origin
            // on their own.
            foreach (var origin in new[] { "*", "http://*.example.com", "http://a.example.com" })
            {
                protocol.AllowedOrigins = new HashSet<string> { origin };
                Assert.True(protocol.Validate(), origin);
            }
            protocol.AllowedOrigins = new HashSet<string> { "http://other.example" };
            Assert.False(protocol.Validate());

            var frame = protocol.OnOutgoingFrame(new Message("d", "t", "c"));
            Assert.Equal((0, 255), (frame[0], frame[^1]));
            // Cutting off the first and last byte leaves exactly the JSON of the message.
            Assert.Equal("t", Encoding.UTF8.GetString(frame[1..^1]).DeSerialize<Message>().Topic);
        }

        [Fact]
        public void TheProxyKeepsAMessageOutAndBackIn()
        {
            var proxy = new SymeVanProtocolProxy();
            var frame = proxy.Out(new Message("d", "t", "c"));
            // In receives the payload without its markers, as OnOutgoingFrame's test strips them.
            var back = proxy.In(frame[1..^1], MessageType.Text);
            // The assertion shows Message's constructor order is data, topic, controller.
            Assert.Equal(("t", "c", "d"), (back.Topic, back.Controller, back.Data));
        }

        private static byte[] Frame(string topic, string controller)
        {
            // The data part is left empty; only topic and controller matter to the server here.
            return new XDataFrame(Json.Serialize(new Message(string.Empty, topic, controller))).ToBytes();
        }

        private static Message ReadMessage(Socket socket)
        {
            var frame = new List<byte>();
            var one = new byte[1];
            // Reading one byte at a time never consumes bytes past the 0xFF end marker into a
            // following frame; a return of 0 means the peer closed and ends the loop.
            while (socket.Receive(one) == 1 && one[0] != 0xFF)
                frame.Add(one[0]);
            // Skip(1) drops the 0x00 start marker.
            return Encoding.UTF8.GetString(frame.Skip(1).ToArray()).DeSerialize<Message>();
        }

        /// <summary>
        /// Minimal web-socket protocol whose handshake reply is a bare 101 status line, so Resolve
        /// can run without a real server response.
        /// </summary>
        private class AuthorsProtocol : XWebSocketProtocol
        {
            public override string HostResponse
            {
                get { return "HTTP/1.1 101 Switching Protocols\r\n\r\n"; }
            }

            public override ILansaRenProtocol NewInstance()
            {
                // Each call hands out a fresh AuthorsProtocol instead of sharing this one.
                return new AuthorsProtocol();
            }
        }
    }
}

/*
 * Runs a WebSocket server on the loopback address that logs each connection event and frame to the
 * console. It also answers frames that begin with "R" by sending back a mirrored coordinate pair.
 * Main attaches the five callbacks and sets a five-minute timeout before starting the server, then
 * sleeps in an endless loop so the process stays alive.
 */
using System;
using System.Timers;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using Alchemy;
using Alchemy.Classes;
namespace WebSocketsConsoleServer
{
    class Program
    {
        private static WebSocketServer _socketserver;

        static void Main(string[] args)
        {
            WebSocketServer socketserver = new WebSocketServer(12345, System.Net.IPAddress.Parse("127.0.0.1"));
            socketserver.OnReceive = OnReceive;
            socketserver.OnSend = OnSend;
            socketserver.OnConnect = OnConnect;
            socketserver.OnConnected = OnConnected;
            socketserver.OnDisconnect = OnDisconnect;
            socketserver.TimeOut = new TimeSpan(0, 5, 0);
            _socketserver = socketserver;
            _socketserver.Start();
            while (true)
            {
                Thread.Sleep(1000);
            }
        }

        private static void OnDisconnect(Alchemy.Classes.UserContext context)
        {
            Console.WriteLine("Disconnect: " + context.ClientAddress);
        }

        private static void OnConnect(Alchemy.Classes.UserContext context)
        {
            Console.WriteLine("Connect : " + context.ClientAddress);
        }

        private static void OnConnected(Alchemy.Classes.UserContext context)
        {
            Console.WriteLine("Connection from: " + context.ClientAddress + " to " + context.RequestPath);
        }

        private static void OnSend(Alchemy.Classes.UserContext context)
        {
            Console.WriteLine("Send: " + context.ClientAddress + ": " + context.DataFrame);
        }

        private static void OnReceive(Alchemy.Classes.UserContext context)
        {
            Console.WriteLine("Receive: " + context.ClientAddress + ": " + context.DataFrame);
            string frame = context.DataFrame.ToString();
            // Only the first character chooses the branch, so any frame starting with "R" is
            // treated as a reflect request.
            switch (frame.Substring(0, 1))
            {
                case "R":
                    // Removes the wrapper text, so "Reflect (150,20)" becomes "150,20".
                    string reflect = frame.Replace("Reflect (", "").Replace(")", "");
                    // Only the first two parts are read, and any further comma-separated values
                    // are ignored.
                    string[] coords = reflect.Split(new Char[] { ',' });
                    // Spaces around a number still parse; any other text is left unanswered.
                    int x, y;
                    if (coords.Length < 2 || !int.TryParse(coords[0], out x) || !int.TryParse(coords[1], out y))
                        break;
                    // Mirrors x about 400 and leaves y unchanged, so 150,20 is answered with
                    // "250,20".
                    x = 400 - x;
                    context.Send(x + "," + y);
                    break;
                default:
                    break;
            }

        }
    }
}

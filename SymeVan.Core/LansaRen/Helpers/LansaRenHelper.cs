using System;
using System.Collections.Generic;
using System.Linq;
using SymeVan.Core.Common.Protocol;
using SymeVan.Core.Common.Socket.Event.Interface;
using SymeVan.Core.LansaRen.CommunicationExtender.XBaseServerContainer;
using SymeVan.Core.LansaRen.Event;
using SymeVan.Core.LansaRen.Interface;
using SymeVan.Core.Utility.Serialization;

namespace SymeVan.Core.LansaRen.Helpers
{
    /// <summary>
    /// Sending to the clients connected to the same handler alias as a sender, the sender included.
    /// </summary>
    public static class LansaRenHelper
    {
        public static void SendToAll(this IXBaseSocket socket, byte[] data)
        {
            foreach (var node in Clients(socket))
                node.LansaRen.Send(data);
        }

        public static void SendToAll(this IXBaseSocket socket, string data)
        {
            socket.SendTo(node => true, data);
        }

        public static void SendTo(this IXBaseSocket socket, Func<XNode, bool> predicate, string message)
        {
            foreach (var node in Clients(socket).Where(predicate))
                node.LansaRen.Send(message);
        }

        /// <summary>
        /// A message with "event" and "data"; the data is the object as JSON text, since the core's
        /// Json writes data contracts only.
        /// </summary>
        public static string AsLansaRenMessage(object obj, string eventName)
        {
            return new LansaRenEvent<string>(System.Text.Json.JsonSerializer.Serialize(obj), eventName).ToString();
        }

        public static string Serialize(IMessage message)
        {
            return Json.Serialize(message);
        }

        public static bool HasParameterKey(this ILansaRenProtocol protocol, string key)
        {
            return protocol.ConnectionContext.QueryString.Get(key) != null;
        }

        private static IEnumerable<XNode> Clients(IXBaseSocket socket)
        {
            return ServerContainer.XNodes.GetAll().Where(node => node.LansaRen.Alias == socket.Alias);
        }
    }
}

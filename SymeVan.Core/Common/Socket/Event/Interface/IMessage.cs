/*
 * A message routed by topic and controller name, with text in Data, bytes in Blob and a
 * MessageType marking which kind it is.
 */
using System.Collections.Generic;
using SymeVan.Core.Common.Socket.Event.Arguments;

namespace SymeVan.Core.Common.Socket.Event.Interface
{
    public interface IMessage
    {
        string Topic { get; set; }

        string Controller { get; set; }

        string Data { get; set; }

        MessageType MessageType { get; set; }

        List<byte> Blob { get; set; }
    }
}

/*
 * Converts between wire bytes and messages: In builds a message from a payload of the given type,
 * and Out turns a message back into bytes.
 */
using System.Collections.Generic;
using SymeVan.Core.Common.Socket.Event.Arguments;
using SymeVan.Core.Common.Socket.Event.Interface;

namespace SymeVan.Core.Common.Protocol
{
    public interface IProtocolProxy
    {
        IMessage In(IEnumerable<byte> payload, MessageType messageType);

        byte[] Out(IMessage message);
    }
}

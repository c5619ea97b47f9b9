/*
 * Converts between raw socket payloads and message objects. In wraps incoming bytes and their
 * message type in a Message, and Out serializes a message through LansaRenHelper and frames it as
 * an XDataFrame to get the bytes to send.
 */
using System.Collections.Generic;
using SymeVan.Core.Common.Protocol;
using SymeVan.Core.Utility.Protocol.FrameBuilders;
using SymeVan.Core.Common.Socket.Event.Arguments;
using SymeVan.Core.Common.Socket.Event.Interface;
using SymeVan.Core.Common.Utility.Serialization;
using SymeVan.Core.LansaRen.Helpers;
using SymeVan.Core.LansaRen.Model;
using SymeVan.Plugin.Framework;

namespace SymeVan.Protocol
{
    public class SymeVanProtocolProxy : IProtocolProxy
    {
        private readonly ILansaRenJsonSerializer _jsonSerializer;
        public SymeVanProtocolProxy()
        {
            // The serializer is resolved once, from the plugin composition container, and every
            // message created in In shares it.
            _jsonSerializer = Composable.GetExport<ILansaRenJsonSerializer>();
        }

        #region IProtocolProxy
        public IMessage In(IEnumerable<byte> payload, MessageType messageType)
        {
            return new Message(payload,messageType,_jsonSerializer,"");
        }

        public byte[] Out(IMessage message)
        {
            return new XDataFrame(LansaRenHelper.Serialize(message)).ToBytes();
        }
        #endregion
    }
}

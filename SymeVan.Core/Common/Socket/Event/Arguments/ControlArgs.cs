/*
 * Event arguments carrying one frame's kind and raw bytes. FrameType adds the control frames Ping,
 * Pong and Close to the Text and Binary kinds that MessageType allows for whole messages.
 */
using System;

namespace SymeVan.Core.Common.Socket.Event.Arguments
{
    public class ControlArgs : EventArgs
    {
        public ControlArgs(FrameType frameType, byte[] data)
        {
            this.FrameType = frameType;
            this.Data = data;
        }

        public FrameType FrameType { get; private set; }

        public byte[] Data { get; private set; }
    }

    public enum FrameType
    {
        Text,
        Binary,
        Ping,
        Pong,
        Close
    }

    public enum MessageType
    {
        Text,
        Binary
    }
}

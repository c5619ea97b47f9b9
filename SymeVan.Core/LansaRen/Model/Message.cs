using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SymeVan.Core.Common.Socket.Event.Arguments;
using SymeVan.Core.Common.Socket.Event.Interface;
using SymeVan.Core.Common.Utility.Serialization;

namespace SymeVan.Core.LansaRen.Model
{
    /// <summary>
    /// A message of the second generation. A text message is JSON with "topic", "controller" and
    /// "data", written by the core's Json and read back by the same contract.
    /// </summary>
    [DataContract]
    public class Message : IMessage
    {
        /// <summary>
        /// The controller given is kept where the payload names none.
        /// </summary>
        public Message(IEnumerable<byte> payload, MessageType messageType, ILansaRenJsonSerializer jsonSerializer, string controller)
        {
            this.MessageType = messageType;
            this.Controller = controller;
            if (messageType == MessageType.Binary)
            {
                this.Blob = payload.ToList();
                return;
            }
            var message = jsonSerializer.DeserializeFromString<Message>(Encoding.UTF8.GetString(payload.ToArray()));
            this.Topic = message.Topic;
            this.Data = message.Data;
            if (!string.IsNullOrEmpty(message.Controller))
                this.Controller = message.Controller;
        }

        public Message(string data, string topic, string controller)
        {
            this.Data = data;
            this.Topic = topic;
            this.Controller = controller;
        }

        public Message(Exception exception, string topic, string controller) : this(exception.Message, topic, controller)
        {
        }

        [DataMember(Name = "topic")]
        public string Topic { get; set; }

        [DataMember(Name = "controller")]
        public string Controller { get; set; }

        [DataMember(Name = "data")]
        public string Data { get; set; }

        public MessageType MessageType { get; set; }

        public List<byte> Blob { get; set; }
    }
}

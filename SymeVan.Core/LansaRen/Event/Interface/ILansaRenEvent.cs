/*
 * Contract for an event message: an event name and data string, with raw bytes, a payload string
 * and a dynamic Json view, filled through SetPayload.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.Serialization;
namespace SymeVan.Core.LansaRen.Event.Interface
{
    public interface ILansaRenEvent
    {
        List<byte> Bytes { get; set; }

        string PayLoad { get; set; }

        dynamic Json { get; set; }

        [DataMember(Name = "event", IsRequired = true)]
        string Event { get; set; }

        [DataMember(Name = "data", IsRequired = true)]
        string Data { get; set; }

        void SetPayload(string json);

        string ToString();
    }
}

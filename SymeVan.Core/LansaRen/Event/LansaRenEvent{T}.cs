/*
 * A typed event that pairs an event name with a data object of type T, written through its data
 * contract as JSON "event" and "data" members when turned into text.
 */
using System;
using System.Runtime.Serialization;
using SymeVan.Core.Utility.Serialization;
using SymeVan.Core.LansaRen.Event.Interface;

namespace SymeVan.Core.LansaRen.Event
{
    [Serializable]
    [DataContract]
    public class LansaRenEvent<T> : ILansaRenEvent<T>
    {
        public LansaRenEvent(T obj, string eventname)
        {
            this.Data = obj;
            this.Event = eventname;
        }

        [DataMember(Name = "event", IsRequired = true)]
        public string Event { get; set; }
        
        [DataMember(Name = "data", IsRequired = true)]
        public T Data { get; set; }

        public override string ToString()
        {
            return Json.Serialize(this);
        }
    }
}

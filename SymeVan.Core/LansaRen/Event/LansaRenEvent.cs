/*
 * Holds an event name and a data string, built from raw JSON, from a name plus JSON text, or from
 * a byte list tagged "OnBinary". Parsed JSON is kept as a dynamic object, and SetPayload copies
 * its "data" and "event" fields into Data and Event. PayLoad turns the event back into text,
 * falling back to data-contract serialization when no JSON is held.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SymeVan.Core.Utility.Serialization.Dynamic;
using SymeVan.Core.LansaRen.Event.Interface;
using System.Runtime.Serialization;

namespace SymeVan.Core.LansaRen.Event
{
    [Serializable]
    [DataContract]
    public class LansaRenEvent : ILansaRenEvent, ITextArgs
    {
        public LansaRenEvent()
        {
        }

        public LansaRenEvent(string json)
        {
            this.SetPayload(json);
        }

        public LansaRenEvent(string name, string json)
        {
            this.Data = json;
            this.Event = name;
        }

        public LansaRenEvent(List<byte> data)
        {
            this.Event = "OnBinary";
            this.Bytes = data;
        }

        ~LansaRenEvent()
        {
        }

        public List<byte> Bytes { get; set; }

        public string PayLoad
        {
            get
            {
                // Without parsed JSON, for example after the name/json or binary constructors, the
                // event and data are written as JSON.
                return this.Json != null ? this.Json.ToString() : global::SymeVan.Core.Utility.Serialization.Json.Serialize(this);
            }
            // Assigning a string stores it as Json without parsing it, so Event and Data stay as
            // they were, and the getter returns that string.
            set { this.Json = value;}          
        }

        public dynamic Json { get; set; }

        [DataMember(Name = "event", IsRequired = true)]
        public string Event { get; set; }

        [DataMember(Name = "data", IsRequired = true)]
        public string Data { get; set; }

        public void SetPayload(string json)
        {
            // Null or empty input leaves the event unchanged, and so does a parse that yields
            // null.
            if (String.IsNullOrEmpty(json))
                return;
            this.Json = global::SymeVan.Core.Utility.Serialization.Dynamic.Json.Parse(json, Encoding.UTF8);
            if (this.Json == null)
                return;
            this.Data = this.Json["data"].ToString();
            this.Event = this.Json["event"].ToString();
        }

        public override string ToString()
        {
            return this.PayLoad;
        }

        string ITextArgs.@event
        {
            get { return this.Event; }
        }

        string ITextArgs.data
        {
            get { return this.Data; }
        }

    }
}

using System;
using System.Runtime.Serialization;
using SymeVan.Core.LansaRen.Interface;

namespace SymeVan.Core.LansaRen
{
    /// <summary>
    /// Only Guid is serialized; the live socket reference is left out.
    /// </summary>
    [Serializable]
    [DataContract]
    public class XNode : IXNode
    {
        [DataMember]
        public Guid Guid { get; set; }

        public IXBaseSocket LansaRen { get; set; }

        /// <summary>
        /// The Guid, under the name the interceptors read.
        /// </summary>
        public Guid ClientGuid { get { return this.Guid; } }

        public XNode()
        {
        }   
    }
}

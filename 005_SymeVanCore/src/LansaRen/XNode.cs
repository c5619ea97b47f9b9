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

        public XNode()
        {
        }   
    }
}

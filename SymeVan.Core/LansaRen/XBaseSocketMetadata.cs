using System;
using System.ComponentModel.Composition;

namespace SymeVan.Core.LansaRen
{
    /// <summary>
    /// MEF metadata of a handler: the alias (the request path) it serves and its receive buffer size.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class XBaseSocketMetadata : Attribute
    {
        public XBaseSocketMetadata(string alias, int bufferSize)
        {
            this.Alias = alias;
            this.BufferSize = bufferSize;
        }

        public string Alias { get; private set; }

        public int BufferSize { get; private set; }
    }
}

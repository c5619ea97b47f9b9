/*
 * Holds the context of one connection. The headers collection exists from construction and cannot
 * be replaced, while callers set every other member.
 */
using System;
using System.Collections.Specialized;
using SymeVan.Core.Common.Socket;

namespace SymeVan.Core.LansaRen.Model
{
    public class ConnectionContext : IConnectionContext
    {
        public ConnectionContext()
        {
            this.Headers = new NameValueCollection();
        }

        public Uri RequestUri { get; set; }

        public NameValueCollection Headers { get; private set; }

        public NameValueCollection QueryString { get; set; }

        public Guid PersistentId { get; set; }

        public bool Reconnecting { get; set; }

        public bool QoSEnabled { get; set; }

        public bool CleanSession { get; set; }

        public object LogProperties
        {
            // Returns a new anonymous object on each read, holding only the id and the address, so
            // headers and query are left out.
            get { return new { this.PersistentId, this.RequestUri }; }
        }
    }
}

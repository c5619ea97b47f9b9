/*
 * The details of one connection: its request address, headers and query, a persistent id, and the
 * flags for reconnecting, QoS and clean sessions. LogProperties gives an object meant for log
 * entries.
 */
using System;
using System.Collections.Specialized;

namespace SymeVan.Core.Common.Socket
{
    public interface IConnectionContext
    {
        Uri RequestUri { get; set; }

        /// <summary>
        /// Header names in lower case.
        /// </summary>
        NameValueCollection Headers { get; }

        NameValueCollection QueryString { get; set; }

        Guid PersistentId { get; set; }

        bool Reconnecting { get; set; }

        bool QoSEnabled { get; set; }

        bool CleanSession { get; set; }

        object LogProperties { get; }
    }
}

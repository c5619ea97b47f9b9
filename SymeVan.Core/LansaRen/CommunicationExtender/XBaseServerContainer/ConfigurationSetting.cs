/*
 * Loads the server settings from the application's appSettings, all at once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using SymeVan.Core.Common.Configuration;

namespace SymeVan.Core.LansaRen.CommunicationExtender.XBaseServerContainer
{
    /// <summary>
    /// The location the server listens on, the allowed origins ("*" for any, else a comma
    /// separated list), the heartbeat timeout in ms and the four interceptor switches.
    /// </summary>
    public class ConfigurationSetting : IConfigurationSetting
    {
        /// <summary>
        /// A missing key throws right here. Get returns null, and new Uri, Split, int.Parse and
        /// bool.Parse each reject it, so a bad file fails when this object is constructed.
        /// </summary>
        public ConfigurationSetting()
        {
            var settings = ConfigurationManager.AppSettings;
            this.Uri = new Uri(settings.Get("SymeVan.Location"));
            // Entries are not trimmed, so "a, b" yields "a" and " b". The set drops duplicates. A
            // lone "*" stands for any origin.
            this.Origin = new HashSet<string>(settings.Get("SymeVan.Origin").Split(','));
            this.HeartbeatTimeout = int.Parse(settings.Get("SymeVan.HeartbeatTimeout"));
            this.MessageInterceptorsOn = bool.Parse(settings.Get("SymeVan.MessageInterceptorsOn"));
            this.ErrorInterceptorsOn = bool.Parse(settings.Get("SymeVan.ErrorInterceptorsOn"));
            this.ConnectionInterceptorsOn = bool.Parse(settings.Get("SymeVan.ConnectionInterceptorsOn"));
            this.HandshakeInterceptorsOn = bool.Parse(settings.Get("SymeVan.HandshakeInterceptorsOn"));
        }

        public Uri Uri { get; private set; }

        public ISet<string> Origin { get; private set; }

        public int HeartbeatTimeout { get; private set; }

        /// <summary>
        /// Unlike the settings above, these four switches have public setters; the tests flip them
        /// at run time and then restore them.
        /// </summary>
        public bool MessageInterceptorsOn { get; set; }

        public bool ErrorInterceptorsOn { get; set; }

        public bool ConnectionInterceptorsOn { get; set; }

        public bool HandshakeInterceptorsOn { get; set; }
    }
}

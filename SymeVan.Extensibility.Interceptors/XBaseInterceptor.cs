/*
 * Sets up what each interceptor shares: on construction it copies the four tracking switches from
 * the loaded configuration, resolves a per-type log folder under the plugin catalog path, creates
 * the folder if it is absent and fixes a dated file name that subclasses join to LogPath with a
 * backslash.
 */
using System;
using System.Configuration;
using System.IO;
using SymeVan.Core.LansaRen.CommunicationExtender.XBaseServerContainer;

namespace SymeVan.Extensibility.Interceptors
{
    public abstract class XBaseInterceptor
    {
        protected XBaseInterceptor()
        {
            InterceptorName = GetType().Name;
            MessageTrackingEnabled = ConfigurationLoader.ConfigurationSettings.MessageInterceptorsOn;
            ErrorTrackingEnabled = ConfigurationLoader.ConfigurationSettings.ErrorInterceptorsOn;
            ConnectionTrackingEnabled = ConfigurationLoader.ConfigurationSettings.ConnectionInterceptorsOn;
            HandshakeTrackingEnabled = ConfigurationLoader.ConfigurationSettings.HandshakeInterceptorsOn;

            // bool.Parse throws when the setting is missing or is not true or false, so
            // construction then fails.
            var isrelative = bool.Parse(ConfigurationManager.AppSettings.Get("SymeVan.PluginCatalogIsRelative"));
            if (isrelative)
            {
                var relPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings.Get("SymeVan.PluginCatalog"));
                relPath = Path.GetFullPath(relPath);
                LogPath = relPath;
            }
            else
            {
                LogPath = ConfigurationManager.AppSettings.Get("SymeVan.PluginCatalog");
            }

            // This is plain concatenation, so the catalog path must end with a backslash; for
            // example, Plugins\ gives Plugins\Log\XErrorInterceptor.
            LogPath = LogPath + "Log\\" + InterceptorName;
            if (!Directory.Exists(LogPath))
                Directory.CreateDirectory(LogPath);


            // The date is read once, so an instance that lives past midnight keeps appending to
            // the earlier day's file.
            FileName = InterceptorName + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
        }

        public string LogPath { get; set; }
        public string FileName { get; set; }
        public string InterceptorName { get; private set; }
        public bool MessageTrackingEnabled { get; set; }
        public bool ErrorTrackingEnabled { get; set; }
        public bool ConnectionTrackingEnabled { get; set; }
        public bool HandshakeTrackingEnabled { get; set; }
    }
}

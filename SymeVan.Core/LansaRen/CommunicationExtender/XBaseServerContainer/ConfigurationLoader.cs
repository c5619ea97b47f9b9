namespace SymeVan.Core.LansaRen.CommunicationExtender.XBaseServerContainer
{
    /// <summary>
    /// The server's settings, read once from the app config.
    /// </summary>
    public static class ConfigurationLoader
    {
        public static readonly ConfigurationSetting ConfigurationSettings = new ConfigurationSetting();
    }
}

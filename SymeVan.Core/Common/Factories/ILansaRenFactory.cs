namespace SymeVan.Core.Common.Factories
{
    public interface ILansaRenFactory
    {
        /// <summary>
        /// The controller plug-in of an alias; null where no plug-in provides it.
        /// </summary>
        ControllerPlugin GetPluginById(string alias);
    }
}

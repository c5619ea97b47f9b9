using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

namespace SymeVan.Plugin.Framework
{
    /// <summary>
    /// One container over the catalog of SymeVan.Core.Plugin.MEF.Composable, so a shared part is
    /// one instance for every caller.
    /// </summary>
    public static class Composable
    {
        private static readonly Lazy<CompositionContainer> Container = new Lazy<CompositionContainer>(
            () => new CompositionContainer(SymeVan.Core.Plugin.MEF.Composable.AggrCatalog, true));

        /// <summary>
        /// Null where nothing exports T.
        /// </summary>
        public static T GetExport<T>()
        {
            return Container.Value.GetExports<T>().Select(e => e.Value).FirstOrDefault();
        }

        /// <summary>
        /// The export of T whose part is of the given type; null where there is none.
        /// </summary>
        public static T GetExport<T>(Type type)
        {
            return Container.Value.GetExports<T>().Select(e => e.Value).FirstOrDefault(e => e.GetType() == type);
        }
    }
}

using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

namespace SymeVan.Plugin.Framework
{
    /// <summary>
    /// The container that SymeVan.Core.Plugin.MEF.Composable composes every object in, so a shared
    /// part is one instance for every caller.
    /// </summary>
    public static class Composable
    {
        private static CompositionContainer Container
        {
            get { return SymeVan.Core.Plugin.MEF.Composable.SharedContainer; }
        }

        /// <summary>
        /// Null where nothing exports T.
        /// </summary>
        public static T GetExport<T>()
        {
            return Container.GetExports<T>().Select(e => e.Value).FirstOrDefault();
        }

        /// <summary>
        /// The export of T whose part is of the given type; null where there is none.
        /// </summary>
        public static T GetExport<T>(Type type)
        {
            return Container.GetExports<T>().Select(e => e.Value).FirstOrDefault(e => e.GetType() == type);
        }
    }
}

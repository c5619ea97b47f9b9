using System.ComponentModel.Composition.Hosting;

namespace SymeVan.Core.Plugin.MEF
{
    /// <summary>
    /// Interface for and item used in a MEF composition.
    /// </summary>
    public interface IComposable
    {
        /// <summary>
        /// The MEF CompositionContainer that the current item is using
        /// </summary>
        CompositionContainer Container { get; }
    }
}

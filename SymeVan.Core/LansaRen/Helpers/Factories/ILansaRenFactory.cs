using SymeVan.Core.LansaRen.Interface;

namespace SymeVan.Core.LansaRen.Helpers.Factories
{
    public interface ILansaRenFactory
    {
        /// <summary>
        /// Never null: an alias that no handler exports gives a handler whose CorrectHandler is false.
        /// </summary>
        IXBaseSocket Create(string alias);
    }
}

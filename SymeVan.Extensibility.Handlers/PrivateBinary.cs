/*
 * Abstract XBaseSocket base with no Export attribute and no added behavior.
 */
using System.ComponentModel.Composition;
using SymeVan.Core.LansaRen;

namespace SymeVan.Extensibility.Handlers
{
    public abstract class PrivateBinary : XBaseSocket
    {
        protected PrivateBinary()
        {
        }
    }
}

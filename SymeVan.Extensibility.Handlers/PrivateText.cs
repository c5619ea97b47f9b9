/*
 * Empty abstract XBaseSocket base; it carries no Export attribute itself.
 */
using System.ComponentModel.Composition;
using SymeVan.Core.LansaRen;

namespace SymeVan.Extensibility.Handlers
{
    public abstract class PrivateText : XBaseSocket
    {
        protected PrivateText()
        {
        }
    }
}

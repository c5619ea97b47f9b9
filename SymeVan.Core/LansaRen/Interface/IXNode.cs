/*
 * Links a client's Guid to its socket; ServerContainer stores the pair in XNodes under that Guid.
 */
using System;

namespace SymeVan.Core.LansaRen.Interface
{
    public interface IXNode
    {
        Guid Guid { get; set; }

        IXBaseSocket LansaRen { get; set; }
    }
}

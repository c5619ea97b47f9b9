using System;
using System.ComponentModel.Composition;

namespace SymeVan.Plugin.Framework.Attributes
{
    /// <summary>
    /// Exports a plug-in part under a contract type; MEF reads it as its own ExportAttribute.
    /// </summary>
    public class Export : ExportAttribute
    {
        public Export(Type contractType) : base(contractType)
        {
        }
    }
}

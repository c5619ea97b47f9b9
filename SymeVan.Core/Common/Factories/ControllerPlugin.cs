/*
 * Pairs a controller instance with its runtime type, as LansaRenFactory.GetPluginById returns it.
 */
using System;
using SymeVan.Core.Common.Protocol;

namespace SymeVan.Core.Common.Factories
{
    public class ControllerPlugin
    {
        public Type Type { get; set; }

        public ILansaRenController Controller { get; set; }
    }
}

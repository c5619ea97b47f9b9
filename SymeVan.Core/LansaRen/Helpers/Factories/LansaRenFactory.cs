/*
 * Both lookups scan the imported parts in order and take the first whose alias matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SymeVan.Core.Common.Factories;
using SymeVan.Core.Common.Protocol;
using SymeVan.Core.LansaRen.Interface;

namespace SymeVan.Core.LansaRen.Helpers.Factories
{
    /// <summary>
    /// Finds the plug-in of an alias: a handler by its XBaseSocketMetadata, a controller by its Alias.
    /// </summary>
    [Export(typeof(ILansaRenFactory))]
    [Export(typeof(Common.Factories.ILansaRenFactory))]
    public class LansaRenFactory : ILansaRenFactory, Common.Factories.ILansaRenFactory
    {
        [ImportMany]
        public IEnumerable<Lazy<IXBaseSocket, IDictionary<string, object>>> Handlers { get; set; }

        [ImportMany]
        public IEnumerable<Lazy<ILansaRenController>> Controllers { get; set; }

        public IXBaseSocket Create(string alias)
        {
            // The comparison is case-sensitive. An unknown alias yields a plain XBaseSocket with
            // no metadata, whose CreateStream does nothing. For a match, the imported Value serves
            // only as a prototype: NewInstance makes the socket that is returned.
            var handler = this.Handlers.FirstOrDefault(h => alias.Equals(h.Metadata["Alias"]));
            return handler != null ? handler.Value.NewInstance() : new XBaseSocket { Alias = alias };
        }

        public ControllerPlugin GetPluginById(string alias)
        {
            // Select builds each controller as it passes, until one matches. No match returns null
            // rather than throwing.
            var controller = this.Controllers.Select(c => c.Value).FirstOrDefault(c => c.Alias == alias);
            return controller == null ? null : new ControllerPlugin { Type = controller.GetType(), Controller = controller };
        }
    }
}

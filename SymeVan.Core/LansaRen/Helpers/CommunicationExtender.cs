/*
 * Base class for MEF-composed helpers that receives the container's shared ILansaRenFactory and
 * IXBaseServerContainer through property imports.
 */
using System.ComponentModel.Composition;
using SymeVan.Core.Plugin.MEF;
using SymeVan.Core.LansaRen.Helpers.Factories;
using SymeVan.Core.LansaRen.Interface;

namespace SymeVan.Core.LansaRen.Helpers
{
    public class CommunicationExtender : Composable
    {
        [Import(typeof(ILansaRenFactory), RequiredCreationPolicy = CreationPolicy.Shared)]
        public ILansaRenFactory LansaRenFactory { get; set; }

        [Import(typeof(IXBaseServerContainer), RequiredCreationPolicy = CreationPolicy.Shared)]
        public IXBaseServerContainer XBaseServerContainer { get; set; }

        /// <summary>
        /// Protected, so only derived classes can be created.
        /// </summary>
        protected CommunicationExtender()
        {
        }
    }
}

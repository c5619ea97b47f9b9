/*
 * Exported through MEF as an IXBaseSocket handler that takes each incoming binary payload and
 * hands it, unchanged, to LansaRenHelper.SendToAll. NonShared means MEF builds a separate instance
 * for each import.
 */
using System.ComponentModel.Composition;
using SymeVan.Core.LansaRen;
using SymeVan.Core.LansaRen.Event.Arguments;
using SymeVan.Core.LansaRen.Helpers;
using SymeVan.Core.LansaRen.Interface;

namespace SymeVan.Extensibility.Handlers
{
    /// <summary>
    /// GenericBinary XBaseSocket class.
    /// </summary>
    [Export(typeof(IXBaseSocket))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [XBaseSocketMetadata("GenericBinary", 16384)]
    public class GenericBinary : XBaseSocket
    {
        #region Constructor
        public GenericBinary()
        {
            // Because the subscription is made in the constructor, each instance relays its own
            // traffic, including those from NewInstance.
            OnIncomming += GenericBinary_OnIncomming;
        }
        #endregion

        #region XBaseSocket overrides and event handlers
        void GenericBinary_OnIncomming(object sender, OnIncommingArgs e)
        {
            LansaRenHelper.SendToAll(this, e.Bytes);
        }
        /// <summary>
        /// Returns a new object so that its constructor wires the handler again.
        /// </summary>
        public override IXBaseSocket NewInstance()
        {
            return new GenericBinary();
        }
        #endregion
    }
}

/*
 * Exported through MEF as an IXBaseSocket handler that passes incoming text to SendToAll and
 * reports errors back as a message tagged OnError. The constructor subscribes both handlers, so
 * every instance handles its own events.
 */
using System.ComponentModel.Composition;
using SymeVan.Core.LansaRen;
using SymeVan.Core.LansaRen.Event.Arguments;
using SymeVan.Core.LansaRen.Helpers;
using SymeVan.Core.LansaRen.Interface;

namespace SymeVan.Extensibility.Handlers
{
    /// <summary>
    /// GenericText XBaseSocket class.
    /// </summary>
    [Export(typeof(IXBaseSocket))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [XBaseSocketMetadata("GenericText", 8192)]
    public class GenericText : XBaseSocket
    {
        #region Constructor

        public GenericText()
        {
            OnIncomming += GenericText_OnIncomming;
            OnError += GenericText_OnError;
        }

        #endregion

        #region XBaseSocket overrides and event handlers

        void GenericText_OnError(object sender, OnErrorArgs e)
        {
            // Packs the error text and the exception's message into one anonymous object, which is
            // wrapped as a message named OnError.
            var message = LansaRenHelper.AsLansaRenMessage(new { e.Message, ExceptionMessage = e.Exception.Message }, "OnError");
            // Only peers whose underlying socket is still connected receive the report.
            this.SendTo(p => p.LansaRen.Socket.Connected, message);
        }
        void GenericText_OnIncomming(object sender, OnIncommingArgs e)
        {
            // Text is passed unchanged to SendToAll on this instance, not through LansaRenHelper
            // as in the binary handler.
            this.SendToAll(e.Data);
        }
        public override IXBaseSocket NewInstance()
        {
            return new GenericText();
        }
        #endregion
    }
}

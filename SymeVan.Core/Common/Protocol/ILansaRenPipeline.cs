/*
 * A step that receives each incoming message together with a controller, asynchronously.
 */
using System.Threading.Tasks;
using SymeVan.Core.Common.Socket.Event.Interface;

namespace SymeVan.Core.Common.Protocol
{
    public interface ILansaRenPipeline
    {
        Task OnIncomingMessage(ILansaRenController controller, IMessage message);
    }
}

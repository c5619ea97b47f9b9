/*
 * Decides asynchronously, from a protocol, whether a principal could be got.
 */
using System.Threading.Tasks;

namespace SymeVan.Core.Common.Protocol
{
    public interface ILansaRenAuthenticationPipeline
    {
        Task<bool> GetPrincipal(ILansaRenProtocol protocol);
    }
}

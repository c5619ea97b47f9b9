// Stand-in for the sign-in step (compiled into SymeVan.Core): it lets every connection through.
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using SymeVan.Core.LansaRen.Helpers;

namespace SymeVan.Core.Common.Protocol
{
    [Export(typeof(ILansaRenAuthenticationPipeline))]
    public class AuthenticationPipeline : ILansaRenAuthenticationPipeline
    {
        public Task<bool> GetPrincipal(ILansaRenProtocol protocol)
        {
            return TaskAsyncHelper.True;
        }
    }
}

using System.Threading.Tasks;

namespace SymeVan.Core.Common.Protocol
{
    /// <summary>
    /// A controller plug-in that takes the messages of its alias.
    /// </summary>
    public interface ILansaRenController
    {
        string Alias { get; }

        bool CorrectController { get; set; }

        ILansaRenProtocol ProtocolInstance { get; set; }

        string MessageProcessingRule { get; set; }

        bool AuthorizeOnMessage { get; set; }

        bool RequireSslOnMessage { get; set; }

        string AuthorizeAttribute { get; set; }

        bool Initialized { get; }

        Task Open();

        Task Close(bool communicate);
    }
}

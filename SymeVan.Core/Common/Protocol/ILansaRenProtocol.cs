using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using SymeVan.Core.Common.Configuration;
using SymeVan.Core.Common.Socket;

namespace SymeVan.Core.Common.Protocol
{
    /// <summary>
    /// A protocol of the second generation. Every class that implements it is a MEF export; the
    /// server asks each whether it Matches the opening bytes, and the one that does Resolves a new
    /// instance for the connection.
    /// </summary>
    [InheritedExport(typeof(ILansaRenProtocol))]
    public interface ILansaRenProtocol
    {
        string ProtocolIdentifier { get; }

        string Handshake { get; set; }

        byte[] RawHandshake { get; set; }

        ITransport Transport { get; set; }

        IConfigurationSetting ConfigurationSetting { get; set; }

        ISet<string> AllowedOrigins { get; set; }

        IConnectionContext ConnectionContext { get; set; }

        Task SetHeaders();

        Task SetUri();

        Task SetQueryString();

        Task<bool> Match(IList<byte> handshake);

        Task<ILansaRenProtocol> Resolve(IEnumerable<byte> handshake, ITransport socketWrapper, IConfigurationSetting configuration);

        ILansaRenProtocol NewInstance();

        Task<bool> DoHandshake();

        Task<byte[]> GetHostResponse();

        Task<bool> Send(byte[] buffer);

        Task Receive();
    }
}

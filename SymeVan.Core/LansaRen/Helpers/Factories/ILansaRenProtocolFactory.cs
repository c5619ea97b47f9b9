using System.Collections.Generic;
using SymeVan.Core.LansaRen.Protocol.Interface;

namespace SymeVan.Core.LansaRen.Helpers.Factories
{
    public interface ILansaRenProtocolFactory
    {
        IEnumerable<ILansaRenProtocol> Protocols { get; }

        /// <summary>
        /// Null where no protocol takes the opening request.
        /// </summary>
        ILansaRenProtocol GetLansaRenProtocol(byte[] buffer, int read, string location, IList<string> origin);
    }
}

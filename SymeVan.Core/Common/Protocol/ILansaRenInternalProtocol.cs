/*
 * A marker interface with no members; implementing it adds no behaviour.
 */
namespace SymeVan.Core.Common.Protocol
{
    public interface ILansaRenInternalProtocol
    {
    }
}

/*
 * Reads JSON text into an object of a requested type, as Message does for text payloads.
 */
namespace SymeVan.Core.Common.Utility.Serialization
{
    public interface ILansaRenJsonSerializer
    {
        T DeserializeFromString<T>(string json);
    }
}

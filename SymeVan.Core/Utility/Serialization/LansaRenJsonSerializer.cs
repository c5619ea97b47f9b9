/*
 * The exported JSON reader; it hands the string to the DeSerialize extension method for the
 * requested type.
 */
using System.ComponentModel.Composition;
using SymeVan.Core.Common.Utility.Serialization;

namespace SymeVan.Core.Utility.Serialization
{
    [Export(typeof(ILansaRenJsonSerializer))]
    public class LansaRenJsonSerializer : ILansaRenJsonSerializer
    {
        public T DeserializeFromString<T>(string json)
        {
            return json.DeSerialize<T>();
        }
    }
}

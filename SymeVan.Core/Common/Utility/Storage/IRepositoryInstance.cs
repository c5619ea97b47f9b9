/*
 * Read-only keyed lookup; RepositoryInstance answers it from a concurrent dictionary, giving V's
 * default for absent keys.
 */
using System.Collections.Generic;

namespace SymeVan.Core.Common.Utility.Storage
{
    public interface IRepositoryInstance<K, V>
    {
        bool ContainsKey(K key);

        V GetById(K key);

        IEnumerable<V> GetAll();
    }
}

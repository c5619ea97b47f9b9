using System.Collections.Concurrent;
using System.Collections.Generic;
using SymeVan.Core.Common.Utility.Storage;

namespace SymeVan.Core.Utility.Storage
{
    public class RepositoryInstance<K, V> : ConcurrentDictionary<K, V>, IRepositoryInstance<K, V>
    {
        /// <summary>
        /// The default of V where the key is not held.
        /// </summary>
        public V GetById(K key)
        {
            V value;
            this.TryGetValue(key, out value);
            return value;
        }

        public IEnumerable<V> GetAll()
        {
            return this.Values;
        }
    }
}

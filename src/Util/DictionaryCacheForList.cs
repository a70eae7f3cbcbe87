/*
 * Caches list lookups by key: Get scans the list with the matcher only on a cache miss.
 */
using System;
using System.Collections.Generic;
using Game.Util;

namespace Game.Util
{
    public class DictionaryCacheForList<K, V> where V : class
    {
        private Dictionary<K, V> _cache;
        private List<V>          _source;
        private Func<K, V, bool> _finder;

        public DictionaryCacheForList(List<V> list, Func<K, V, bool> matcher)
        {
            _cache  = new Dictionary<K, V>();
            _source = list;
            _finder = matcher;
        }
        

        public V Get(K key)
        {
            V val;
            if (!_cache.TryGetValue(key, out val))
            {
                val = _source.Find(value => _finder(key, value));
                // Only hits are cached, so a missing key rescans the list on each call, and a
                // cached key keeps its first match even if the list changes.
                if (val != null)
                    _cache.Add(key, val);
            }

            return val;
        }

    }
}

using System;
using System.Collections.Generic;

namespace Fenlalio.CommonLibrary.Caching
{
    /// <summary>
    /// A cache of values by key; a value that is not held is made on first use where the cache has a factory.
    /// </summary>
    public class KeyedCache<TValue> where TValue : class
    {
        private readonly Dictionary<string, TValue> _items = new Dictionary<string, TValue>();
        private readonly Func<string, TValue> _create;

        protected KeyedCache(Func<string, TValue> create)
        {
            _create = create;
        }

        public void Set(string key, TValue value)
        {
            lock (_items)
            {
                _items[key] = value;
            }
        }

        public TValue Get(string key)
        {
            lock (_items)
            {
                TValue value;
                if (!_items.TryGetValue(key, out value) && _create != null)
                {
                    _items[key] = value = _create(key);
                }

                return value;
            }
        }
    }
}

// Stand-in for the Membase .NET client's MembaseClient together with the Membase server behind it:
// the items are kept in this process's memory, each until the expiry it was stored with.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Enyim.Caching.Memcached;
using Membase.Configuration;

namespace Membase
{
    public class MembaseClient
    {
        private readonly ConcurrentDictionary<string, (object Value, DateTime Expires)> _items =
            new ConcurrentDictionary<string, (object Value, DateTime Expires)>();

        public MembaseClient(IMembaseClientConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration", "The Membase client's configuration section was not found.");
            }
        }

        public object Get(string key)
        {
            if (!_items.TryGetValue(key, out var item))
            {
                return null;
            }
            if (item.Expires <= DateTime.UtcNow)
            {
                _items.TryRemove(new KeyValuePair<string, (object Value, DateTime Expires)>(key, item));
                return null;
            }
            return item.Value;
        }

        /// <summary>
        /// The mode is ignored; every store overwrites, as Set does.
        /// </summary>
        public void Store(StoreMode mode, string key, object value, TimeSpan validFor)
        {
            _items[key] = (value, DateTime.UtcNow + validFor);
        }

        public void Remove(string key)
        {
            _items.TryRemove(key, out _);
        }

        public void FlushAll()
        {
            _items.Clear();
        }
    }
}

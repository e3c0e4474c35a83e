using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NHibernate.Cache;
using Membase;
using Membase.Configuration;


namespace MembaseCacheProvider
{
    /// <summary>
    /// The client and hasher are static. The first cache built creates them from its section name,
    /// and every later region shares them, whatever section name it passes.
    /// </summary>
    public class MembaseNhCache : ICache
    {
        private readonly string _region;
        private static MembaseClient _client;
        private readonly string _regionPrefix;
        private static HashAlgorithm _hasher;
        private readonly int _expiration;

        //here we call the actual initialization of membase, using the membase settings from the configuration file
        public MembaseNhCache(string regionName, CacheRegionElement regionConf, string sectionName)
        {
            _region = regionName;
            // A region with no element gets no prefix and a 20 minute expiry.
            _regionPrefix = regionConf != null ? regionConf.RegionPrefix : "";
            _expiration = regionConf != null ? regionConf.Expiration : 20;
            if (_client == null)
            {
                var clientConfiguration = ConfigurationManager.GetSection(sectionName) as IMembaseClientConfiguration;
                _client = new MembaseClient(clientConfiguration);
                _hasher = MD5.Create();
            }
        }

        /// <summary>
        /// this method gets the full key for out key <br />
        /// if you putthe sql in you key you see that the key is usuyally more than 250 characters and need to be hashed off as well
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string FullKeyAsString(object key)
        {
            // Example: prefix "books", region "Books", key 1 gives "books_Books@1". Without a
            // prefix it is "Authors@1", and a null key gives "Books@".
            return string.Format("{0}{1}@{2}",
                                 !(string.IsNullOrWhiteSpace(_regionPrefix)) ? _regionPrefix + "_" : string.Empty,
                                 _region,
                                 key == null ? string.Empty : key.ToString());
        } 

        /// <summary>
        /// this gets the keys for our membase keys
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string KeyAsString(object key)
        {
            var fullKey = FullKeyAsString(key);
            // Memcached keys must be shorter than 250 characters. Longer keys become a 24
            // character base64 MD5, which contains no spaces, so no replacement is needed.
            if (fullKey.Length >= 250)
            {
                //becasue the keys can get so long we need to MD5 hash them sometimes to make then work with membase
                return ComputeHash(fullKey, _hasher);
            }
            // Memcached keys cannot hold spaces. "a b" becomes "a-b", so a key with spaces and the
            // same key with dashes share one entry.
            return fullKey.Replace(' ', '-');
        }

        private static string ComputeHash(string fullKeyString, HashAlgorithm hashAlgorithm)
        {
            var data = Encoding.UTF8.GetBytes(fullKeyString);
            // All regions share one HashAlgorithm instance, and ComputeHash on one instance must
            // not run concurrently.
            lock (hashAlgorithm)
            {
                return Convert.ToBase64String(hashAlgorithm.ComputeHash(data));
            }
        }

        /// <summary>
        /// these are the methods we need to satisfy the NHibernate interface
        /// </summary>

        public object Get(object key)
        {
            var kAsString = KeyAsString(key);//first get the key as a "memcache complient string"
            //use the membaseClient .Net commands to Get, Put and Remove form the memcahce/membase server
            return _client.Get(kAsString);
        }

        public Task<object> GetAsync(object key, CancellationToken cancellationToken)
        {
            return Task.FromResult(Get(key));
        }

        public void Put(object key, object value)
        {
            var kAsString = KeyAsString(key);//first get the key as a "memcache complient string"
            // Set overwrites any existing entry. The expiry is the region's Expiration in minutes.
            _client.Store(Enyim.Caching.Memcached.StoreMode.Set, kAsString, value, TimeSpan.FromMinutes(_expiration));
        }

        public Task PutAsync(object key, object value, CancellationToken cancellationToken)
        {
            Put(key, value);
            return Task.CompletedTask;
        }

        public void Remove(object key)
        {
            var kAsString = KeyAsString(key); //first get the key as a "memcache complient string"
            _client.Remove(kAsString);
        }

        public Task RemoveAsync(object key, CancellationToken cancellationToken)
        {
            Remove(key);
            return Task.CompletedTask;
        }

        public void Clear()
        {
            // FlushAll empties the whole client, so clearing one region also drops every other
            // region's entries.
            _client.FlushAll();
        }

        public Task ClearAsync(CancellationToken cancellationToken)
        {
            Clear();
            return Task.CompletedTask;
        }

        public void Destroy()
        {
            Clear();
        }

        /// <summary>
        /// Left empty, so NHibernate's cache locks take no effect on the server.
        /// </summary>
        public void Lock(object key)
        {
        }

        public Task LockAsync(object key, CancellationToken cancellationToken)
        {
            Lock(key);
            return Task.CompletedTask;
        }

        public void Unlock(object key)
        {
            //further dependingon which caching strategy you are using (ie you called Lock() on the object earlier), this would be used to release the lock
        }

        public Task UnlockAsync(object key, CancellationToken cancellationToken)
        {
            Unlock(key);
            return Task.CompletedTask;
        }

        public long NextTimestamp()
        {
            return Timestamper.Next();
        }

        public int Timeout
        {
            // 60000 ms in Timestamper units, that is one minute.
            get { return Timestamper.OneMs * 60000; }
        }

        public string RegionName
        {
            get { return _region; }
        }
    }
}

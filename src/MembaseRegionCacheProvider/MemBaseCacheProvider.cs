using System.Collections.Generic;
using System.Configuration;
using NHibernate.Cache;

namespace MembaseCacheProvider
{
    /// <summary>
    /// THis is just here to get NHibernate to initialize the cache
    /// </summary>
    public class MemBaseCacheProvider : ICacheProvider
    {
        private static readonly object SyncRoot = new object();

        private static IMembaseNhConfiguration _configuration;

        private static IMembaseNhConfiguration Configuration
        {
            get
            {
                if (_configuration != null){ return _configuration; }

                // Checked again under the lock so only one thread loads the section. Once it is
                // set, later calls return without locking.
                lock (SyncRoot)
                {
                    if (_configuration != null){ return _configuration; }

                    // The element name "membaseNhibernateCache" must match the section name
                    // declared in the application's configuration file.
                    _configuration = ConfigurationManager.GetSection("membaseNhibernateCache") as
                                     IMembaseNhConfiguration;
                    return _configuration;
                }
            }
        }

        #region ICacheProvider Members

        /// <summary>
        /// Each region gets its own cache, built from its configured entry and the section value
        /// shared by all regions.
        /// </summary>
        public ICache BuildCache(string regionName, IDictionary<string, string> properties)
        {
            var configuration = Configuration;
            var conf = configuration.CacheRegions[regionName];
            var section = configuration.Section;
            
            return new MembaseNhCache(regionName, conf, section);
        }

        public long NextTimestamp()
        {
            // Uses NHibernate's own Timestamper rather than a separate clock.
            return Timestamper.Next();
        }

        public void Start(IDictionary<string, string> properties)
        {
            //this is here if you need to run some extra code when the Cache provider is started, like dhecking the Membase server master DB
        }

        public void Stop()
        {
            //this is here if you need to run some extra code when the Cache provider is Stopped, like to release Memory
        }

        #endregion
    }
}

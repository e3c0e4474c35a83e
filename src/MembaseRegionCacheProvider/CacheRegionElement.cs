/*
 * Holds one cache region's settings from configuration: a static constructor builds a single
 * property set shared by every instance, and the read-only accessors cast the stored attribute
 * values back to their types.
 */
using System.Configuration;

namespace MembaseCacheProvider
{
    public class CacheRegionElement : ConfigurationElement
    {
        private static readonly ConfigurationPropertyCollection properties;

        static CacheRegionElement()
        {
            properties = new ConfigurationPropertyCollection();

            // this is the configuration we are interested in
            var name = new ConfigurationProperty("region", typeof (string), string.Empty,
                                                 ConfigurationPropertyOptions.IsKey);
            // Expiration is marked required, so each entry must give it even though a default of
            // 60 is declared.
            var expiration = new ConfigurationProperty("expiration", typeof (int), 60,
                                                       ConfigurationPropertyOptions.IsRequired);
            var regionPrefix = new ConfigurationProperty("regionPrefix", typeof (string), "",
                                                       ConfigurationPropertyOptions.None);

            properties.Add(name);
            properties.Add(expiration);
            properties.Add(regionPrefix);
        }

        public string Name
        {
            // Region name is the key attribute, so it is what entries are looked up by.
            get { return (string)this["region"]; }
        }
        
        protected override ConfigurationPropertyCollection Properties
        {
            get { return properties; }
        }

        public int Expiration
        {
            get { return (int)this["expiration"]; }
        }

        public string RegionPrefix
        {
            get { return (string)this["regionPrefix"]; }
        }
    }
}

using System.Configuration;

namespace MembaseCacheProvider
{
    /// <summary>
    /// The provider loads this from the "membaseNhibernateCache" section.
    /// </summary>
    public sealed class MembaseNhConfiguration : ConfigurationSection, IMembaseNhConfiguration
    {
        private static readonly ConfigurationPropertyCollection properties;

        static MembaseNhConfiguration()
        {
            properties = new ConfigurationPropertyCollection();

            // this is the configuration we are interested in
            var section = new ConfigurationProperty("section", typeof (string), "membase", ConfigurationPropertyOptions.None);

            // here we are going to have all the children sections
            var childs = new ConfigurationProperty(string.Empty, typeof (CacheRegionCollection),
                                                   null, ConfigurationPropertyOptions.IsDefaultCollection);

            // mark as sectoin and list of childs
            properties.Add(section);
            properties.Add(childs);
        }

        public CacheRegionCollection CacheRegions
        {
            get { return (CacheRegionCollection)this[string.Empty]; }
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get { return properties; }
        }

        public string Section
        {
            get { return this["section"] as string; }
        }

    }
}

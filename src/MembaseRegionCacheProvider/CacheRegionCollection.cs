using System.Configuration;

namespace MembaseCacheProvider
{
    /// <summary>
    /// BasicMap with the item name "cache" means each region is a bare &lt;cache&gt; element, keyed
    /// by its Name.
    /// </summary>
    [ConfigurationCollection(typeof (CacheRegionElement), AddItemName = "cache",
        CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class CacheRegionCollection : ConfigurationElementCollection
    {
        #region ConfigurationElementCollection Members

        protected override ConfigurationElement CreateNewElement()
        {
            return new CacheRegionElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The region name is the key, so this[string] finds a region by the name NHibernate
            // asks for.
            return ((CacheRegionElement) element).Name;
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "cache"; }
        }

        #endregion

        // no self defined method is required in CacheRegionCollection as the base object
        // already has the necessary implementation
        // And this controls how to Items can be accessed, to be a collection, Item can be accessed
        // either by int or by object, so it can be CacheRegions[0] or CacheRegions["regionName"]

        public CacheRegionElement this[int index]
        {
            get { return BaseGet(index) as CacheRegionElement; }
            set
            {
                // A set replaces the element at the index and keeps its position: the old one is
                // removed first, then the new one is added there.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        public new CacheRegionElement this[string name]
        {
            // Gives null for a name that has no element, so callers must handle a missing region.
            get { return BaseGet(name) as CacheRegionElement; }
        }

    }
}

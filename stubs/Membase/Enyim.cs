// Stand-in for the two Enyim.Caching types that the provider names.
namespace Enyim.Caching.Memcached
{
    /// <summary>
    /// Only Set exists here; Enyim's StoreMode also has Add and Replace.
    /// </summary>
    public enum StoreMode
    {
        Set
    }

    public interface IMemcachedKeyTransformer
    {
        string Transform(string key);
    }
}

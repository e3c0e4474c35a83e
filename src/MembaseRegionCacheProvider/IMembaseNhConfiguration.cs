/*
 * Exposes per-region cache entries and the client configuration section's name.
 */
namespace MembaseCacheProvider
{
    public interface IMembaseNhConfiguration
    {
        CacheRegionCollection CacheRegions { get; }

        string Section { get;}
    }
}

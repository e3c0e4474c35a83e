using Enyim.Caching.Memcached;

namespace MembaseCacheProvider
{
    //this class was not actually used here, but is avaliable andusesful if when we run our queries and every other space is an underscore 
    //(which make for a better key .toString)
    //this class would replace all spaces with underscores in cache queries to act as a swap-in replacement to the alternate KeyString name
    public class NoSpacesCacheKeyTransformer : IMemcachedKeyTransformer
    {
        #region IMemcachedKeyTransformer Members

        /// <summary>
        /// Memcached text keys cannot contain spaces. Underscores keep the words apart, so "A
        /// Normal String" becomes "A_Normal_String".
        /// </summary>
        public string Transform(string key)
        {
            return key.Replace(" ", "_"); // con vert spaces to underscore so the will look okyball string "A_Normal_String" better than "ANormalString" in the cache memory
        }

        #endregion
    }
}

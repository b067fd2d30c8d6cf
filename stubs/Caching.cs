// Stand-in for the host's static cache (Nop.Core.Caching), kept in Microsoft.Extensions.Caching.Memory.
using Microsoft.Extensions.Caching.Memory;

namespace Nop.Core.Caching
{
    public class CacheKey
    {
        /// <summary>
        /// The prefixes are dropped in this stub, unlike nopCommerce, whose CacheKey keeps them so
        /// that entries can be removed by prefix.
        /// </summary>
        public CacheKey(string key, params string[] prefixes) => Key = key;

        public string Key { get; }
    }

    public interface IStaticCacheManager
    {
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);

        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);

        Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);
    }

    public class MemoryCacheManager : IStaticCacheManager
    {
        private readonly IMemoryCache _memoryCache;

        public MemoryCacheManager(IMemoryCache memoryCache) => _memoryCache = memoryCache;

        /// <summary>Fills the key's placeholders, such as {0}, with the parameters.</summary>
        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters)
        {
            return new CacheKey(string.Format(cacheKey.Key, cacheKeyParameters));
        }

        public Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            return _memoryCache.GetOrCreateAsync(key.Key, entry => acquire());
        }

        public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
        {
            _memoryCache.Remove(PrepareKeyForDefaultCache(cacheKey, cacheKeyParameters).Key);
            return Task.CompletedTask;
        }
    }
}

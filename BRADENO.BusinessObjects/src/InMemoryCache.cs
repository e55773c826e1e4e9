using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BRADENO.BusinessObjects
{
    /// <summary>
    /// Caches items per entity name and Guid, with one lock per key so that concurrent misses build
    /// an item only once.
    /// </summary>
    public class InMemoryCache<TItem>
    {
        private readonly IMemoryCache _cache;
        private readonly int _slidingExpirationTimeInSeconds;
        /// <summary>
        /// Semaphores are added per key and never removed, so this map grows with each distinct key
        /// that misses.
        /// </summary>
        private readonly ConcurrentDictionary<object, SemaphoreSlim> _locks = new ConcurrentDictionary<object, SemaphoreSlim>();
        private readonly string _entityName = string.Empty;

        public InMemoryCache(IMemoryCache cache, string entityName, int slidingExpirationTimeInSeconds)
        {
            _cache = cache;
            _entityName = entityName;
            _slidingExpirationTimeInSeconds = slidingExpirationTimeInSeconds;
        }

        public TItem GetOrCreateCache(Guid globalId, Func<TItem> createItem)
        {
            // Zero or a negative expiry turns caching off, and every call runs createItem
            // directly.
            if (_slidingExpirationTimeInSeconds <= 0)
            {
                return createItem();
            }

            // The key prefix keeps entities of different types apart when they share one
            // IMemoryCache, e.g. "MLevel-<guid>".
            var cacheKey = $"{_entityName}-{globalId}";

            return GetOrCreate(cacheKey, createItem);
        }

        public void Invalidate(Guid id)
        {
            var key = $"{_entityName}-{id}";

            // Removing only after a typed hit leaves alone any entry under the same key that is
            // not a TItem.
            if (_cache.TryGetValue(key, out TItem _))
            {
                _cache.Remove(key);
            }
        }

        /// <summary>
        /// Async variant of the double-checked lookup; the lock is awaited so that no thread is
        /// blocked while the item is created.
        /// </summary>
        private async Task<TItem> GetOrCreate(string key, Func<Task<TItem>> createItem)
        {
            TItem cacheEntry;

            // Look for cache key.
            if (!_cache.TryGetValue(key, out cacheEntry))
            {
                // Key not in cache, so get a lock for it.

                var mylock = _locks.GetOrAdd(key, k => new SemaphoreSlim(1, 1));
                // Only one caller per key passes here at a time, and the rest wait until the item
                // is stored.
                await mylock.WaitAsync();

                try
                {
                    // Double check if already done by another thread
                    if (!_cache.TryGetValue(key, out cacheEntry))
                    {
                        // Key not in cache, so get data.
                        cacheEntry = await createItem();

                        // Set cache options.
                        var cacheEntryOptions = new MemoryCacheEntryOptions()
                            // Set cache entry to expire, when not used
                            .SetSlidingExpiration(TimeSpan.FromSeconds(_slidingExpirationTimeInSeconds))
                            // Keep max for 10 minute
                            .SetAbsoluteExpiration(TimeSpan.FromMinutes(10));

                        // Save data in cache.
                        _cache.Set(key, cacheEntry, cacheEntryOptions);
                    }
                }
                finally
                {
                    // Released in finally so an exception from createItem does not leave the key
                    // locked for every later caller.
                    mylock.Release();
                }
            }

            return cacheEntry;
        }
        /// <summary>
        /// After the lock is taken the cache is checked a second time, because another thread may
        /// have stored the item while this one waited.
        /// </summary>
        private TItem GetOrCreate(string key, Func<TItem> createItem)
        {
            TItem cacheEntry;

            // Look for cache key.
            if (!_cache.TryGetValue(key, out cacheEntry))
            {
                // Key not in cache, so get a lock for it.

                var mylock = _locks.GetOrAdd(key, k => new SemaphoreSlim(1, 1));
                // This blocks the thread while another caller builds the same key.
                mylock.Wait();

                try
                {
                    // Double check if already done by another thread
                    if (!_cache.TryGetValue(key, out cacheEntry))
                    {
                        // Key not in cache, so get data.
                        cacheEntry = createItem();

                        // Set cache options.
                        var cacheEntryOptions = new MemoryCacheEntryOptions()
                            // Set cache entry to expire, when not used
                            .SetSlidingExpiration(TimeSpan.FromSeconds(_slidingExpirationTimeInSeconds))
                            // Keep max for 10 minute
                            .SetAbsoluteExpiration(TimeSpan.FromMinutes(10));

                        // Save data in cache.
                        _cache.Set(key, cacheEntry, cacheEntryOptions);
                    }
                }
                finally
                {
                    mylock.Release();
                }
            }

            return cacheEntry;
        }
    }
}

// Stand-in for ABP's Volo.Abp.Caching: JSON items in Microsoft's IDistributedCache.
using System.Text.Json;
using Microsoft.Extensions.Caching.Distributed;

namespace Volo.Abp.Caching;

public interface IDistributedCache<TCacheItem, TCacheKey>
{
    Task<TCacheItem> GetAsync(TCacheKey key);
    Task SetAsync(TCacheKey key, TCacheItem value, DistributedCacheEntryOptions options = null);
    Task RemoveAsync(TCacheKey key);
}

public interface IDistributedCache<TCacheItem> : IDistributedCache<TCacheItem, string>;

public class DistributedCache<TCacheItem, TCacheKey>(IDistributedCache cache) : IDistributedCache<TCacheItem, TCacheKey>
{
    static string Key(TCacheKey key) => $"{typeof(TCacheItem).Name}:{key}";

    public async Task<TCacheItem> GetAsync(TCacheKey key) =>
        await cache.GetStringAsync(Key(key)) is { } json ? JsonSerializer.Deserialize<TCacheItem>(json) : default;

    public Task SetAsync(TCacheKey key, TCacheItem value, DistributedCacheEntryOptions options = null) =>
        cache.SetStringAsync(Key(key), JsonSerializer.Serialize(value), options ?? new());

    public Task RemoveAsync(TCacheKey key) => cache.RemoveAsync(Key(key));
}

public class DistributedCache<TCacheItem>(IDistributedCache cache) : DistributedCache<TCacheItem, string>(cache), IDistributedCache<TCacheItem>;

using System;
using System.Collections.Generic;

/// <summary>
/// Caches a value per key, filling it on a miss through the callback; only unambiguous results are
/// stored.
/// </summary>
internal sealed class ValueCache<TKet, TData>
{
    private readonly Dictionary<TKet, TData> innerCache;
    private readonly Func<TKet, IPeekable<TData>> populateDataByKeyProc;

    public ValueCache(Func<TKet, IPeekable<TData>> populateDataByKeyProc)
    {
        this.innerCache = new Dictionary<TKet, TData>();
        this.populateDataByKeyProc = populateDataByKeyProc;
    }

    public ValueCache(IEqualityComparer<TKet> comparer, Func<TKet, IPeekable<TData>> populateDataByKeyProc)
    {
        this.innerCache = new Dictionary<TKet, TData>(comparer);
        this.populateDataByKeyProc = populateDataByKeyProc;
    }
    
    /// <summary>
    /// Tries to get data for the given key.
    /// If data is not present in the cache, it invokes the callback to populate the cache for the key.
    /// </summary>
    /// <param name="key">Key</param>
    /// <param name="data">Data associated with the given key.</param>
    /// <returns>True if data was found, otherwise false.</returns>
    public bool TryGetCached(TKet key, out TData data)
    {
        // On a miss the callback result is peeked; if more than one value is available, nothing is
        // cached and false is returned, though data still holds the first value.
        if (!this.innerCache.TryGetValue(key, out data))
        {
            var res = this.populateDataByKeyProc(key);
            data = res.Peek();
            if (res.HasMore())
            {
                return false;
            }

            this.innerCache[key] = data;
            return true;
        }

        return true;
    }
}

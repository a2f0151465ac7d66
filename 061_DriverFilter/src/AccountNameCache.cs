/*
 * Maps Windows security identifiers to account names and keeps each translation in a shared static
 * dictionary guarded by a reader-writer lock. CacheAccountName translates under the writer lock
 * and must run first, because GetAccountName only reads and never fills the dictionary. Both
 * methods key on the lowercased SID string and use "-" when no name is known. Before each insert,
 * the whole dictionary is dropped if it is full or older than the age limit; single entries are
 * never evicted.
 */
using System;
using System.Security.Principal;

internal static class AccountNameCache
{
    /// <summary>
    /// File time of the last age-based clear. It starts at zero, so the first insert always sees a
    /// timeout and resets it.
    /// </summary>
    private static long _cahceLastRefresh;
    private static readonly System.Threading.ReaderWriterLock RwCache = new System.Threading.ReaderWriterLock();

    private static System.Collections.Generic.Dictionary<string, string> _sidUserDictionary = new System.Collections.Generic.Dictionary<string, string>();
    private static int _cacheMaxSize = 1024;
    /// <summary>
    /// Age limit in 100-nanosecond file-time units: 9,000,000,000 units is 900 seconds, or 15
    /// minutes.
    /// </summary>
    private static long _cacheMaxTimeAge = 9000000000L;

    internal static void SetMaxAccountEntries(int value)
    {
        // Zero or negative values are ignored and the previous limit stays.
        if (value > 0)
            _cacheMaxSize = value;
    }

    internal static void SetMaxAccountAgeTicks(long value)
    {
        if (value > 0)
            _cacheMaxTimeAge = value;
    }

    private static void CacheClear()
    {
        bool timeout = false;

        if (DateTime.Now.ToFileTime() - _cahceLastRefresh > _cacheMaxTimeAge)
        {
            timeout = true;
            _cahceLastRefresh = DateTime.Now.ToFileTime();
        }

        // With the default limit of 1024, an insert that finds 1024 entries empties the dictionary
        // first, so it then holds only the new entry.
        if (_sidUserDictionary.Count >= _cacheMaxSize || timeout)
        {
            _sidUserDictionary.Clear();
        }
    }

    internal static void CacheAccountName(SecurityIdentifier sid)
    {
        string username=string.Empty;

        // A timeout of -1 waits for the lock without limit.
        RwCache.AcquireWriterLock(-1);

        try
        {
            if (!_sidUserDictionary.ContainsKey(sid.Value.ToLowerInvariant()))
            {
                try
                {
                    username = sid.Translate(typeof(NTAccount)).ToString();
                }
                catch (IdentityNotMappedException)
                {
                    Logger.LogEvent("AccountNameCache.CacheAccountName", "SID - could not find corresponding user name");
                }
                catch(Exception ex)
                {
                    Logger.LogEvent("AccountNameCache.CacheAccountName", "SID - an error occurred. " + ex.ToString());
                }

                // A failed translation still stores "-". Later lookups get "-" without retrying
                // until the dictionary is next cleared.
                if (String.IsNullOrEmpty(username))
                    username = "-";

                CacheClear();
                _sidUserDictionary.Add(sid.Value.ToLowerInvariant(), username);
            }
        }
        catch (Exception outerEx)
        {
            Logger.LogEvent("AccountNameCache.CacheAccountName", "Failed to put to username cache. " + outerEx.ToString());
        }
        RwCache.ReleaseLock();
    }

    internal static string GetAccountName(SecurityIdentifier sid)
    {
        string username = "-";

        RwCache.AcquireReaderLock(-1);
        
        try
        {
            // The key is lowercased in the same way as on insert, so SID strings that differ only
            // in case share one entry.
            if (_sidUserDictionary.ContainsKey(sid.Value.ToLowerInvariant()))
            {
                string cacheItem = _sidUserDictionary[sid.Value.ToLowerInvariant()];
                username = cacheItem;
            }
            else
            {
                Logger.LogEvent("AccountNameCache.GetAccountName", "Item not found in cache.");
            }
        }
        catch (Exception ex)
        {
            Logger.LogEvent("AccountNameCache.GetAccountName", "Failed to get user from cache. " + ex.ToString());
        }

        RwCache.ReleaseLock(); 

        return username;
    }
}

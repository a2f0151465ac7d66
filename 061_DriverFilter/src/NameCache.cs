/*
 * Caches device names by path in a dictionary guarded by a ReaderWriterLock, with each CacheEntry
 * holding its own lock and load time. Resolve returns a cached name, refreshing it through
 * DeviceNameResolver once it is older than eventSessionExpired. For an unknown path it creates an
 * entry under the writer lock and keeps it only if it yields a non-empty name. Failures are logged
 * and produce an empty string.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DriverFilter.CommonTypes;

static partial class NameCache
{
    #region Fields
    /// <summary>
    /// Counted in the 100 ns ticks used by ToFileTime: 1000 * 1000 * 10 = 10,000,000 ticks per
    /// second, and times 900 seconds that is 15 minutes.
    /// </summary>
    private static long eventSessionExpired = 1000L * 1000 * 10 * 900; // 15 min

    private static Dictionary<string, NameCache.CacheEntry> eventCallbacks = new Dictionary<string, NameCache.CacheEntry>();
    private static ReaderWriterLock eventCallbacksLock = new ReaderWriterLock();
    #endregion Fields

    #region Methods
    internal static void SetMaxEntryAge(long filterRulesTimeout)
    {
        // Zero or negative ages are ignored.
        if (filterRulesTimeout > 0)
            eventSessionExpired = filterRulesTimeout;
    }

    internal static string Resolve(string connectionPath)
    {
        string eventScriptText = String.Empty;
        eventCallbacksLock.AcquireReaderLock(Timeout.Infinite);

        try
        {
            if (eventCallbacks.ContainsKey(connectionPath))
            {                
                eventCallbacks[connectionPath].Refresh(connectionPath);
                string eventCallbackValue = eventCallbacks[connectionPath].GetName();
                eventScriptText = eventCallbackValue;
            }
            else
            {
                // Upgrading briefly gives up the reader lock, so another thread may have added the
                // entry meanwhile; the key is therefore checked again before creating one.
                eventCallbacksLock.UpgradeToWriterLock(Timeout.Infinite);
                if (eventCallbacks.ContainsKey(connectionPath))
                {
                    string eventCallbackValue = eventCallbacks[connectionPath].GetName();
                    eventScriptText = eventCallbackValue;
                }
                else
                {
                    // The new entry's name is returned even when empty, but only non-empty names
                    // are cached, so an empty result is tried again on the next call.
                    NameCache.CacheEntry ecb = new NameCache.CacheEntry(connectionPath);
                    eventScriptText = ecb.GetName();
                    if (String.IsNullOrEmpty(eventScriptText) == false)
                    {
                        eventCallbacks.Add(connectionPath, ecb);
                    }
                    else
                    {
                        Logger.WriteLog(StringDecoder.ResolveString(-1547223707), StringDecoder.ResolveString(-1547223800));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.WriteLog(StringDecoder.ResolveString(-1547223707), StringDecoder.ResolveString(-1547225083) + ex.ToString());
        }

        // ReleaseLock drops whichever lock is held, reader or upgraded writer, and it also runs
        // after a caught exception.
        eventCallbacksLock.ReleaseLock();
        return eventScriptText;
    }

    internal static void ClearCache()
    {
        Exception e = null;
        eventCallbacksLock.AcquireReaderLock(Timeout.Infinite);

        try
        {
            eventCallbacks.Clear();
        }
        catch (Exception ex)
        {
            e = ex;
            Logger.WriteLog(StringDecoder.ResolveString(-1547223595), StringDecoder.ResolveString(-1547225083) + e.ToString());
        }

        eventCallbacksLock.ReleaseLock();
    }
    #endregion Methods

    #region Classes
    private sealed partial class CacheEntry
    {
        private string scriptText;
        private long scriptLoadingTime;
        private ReaderWriterLock scriptAccessLock;


        internal void Refresh(string connectionPath)
        {
            scriptAccessLock.AcquireReaderLock(Timeout.Infinite);

            // Age is compared in ToFileTime ticks. With the default limit, an entry loaded 16
            // minutes ago is queried again, while one loaded 10 minutes ago is not.
            if (DateTime.Now.ToFileTime() - scriptLoadingTime > NameCache.eventSessionExpired)
            {
                scriptAccessLock.UpgradeToWriterLock(Timeout.Infinite);
                string eventScriptText = DeviceNameResolver.QueryDeviceName(connectionPath);
                if (String.IsNullOrEmpty(eventScriptText) == false)
                {
                    scriptText = eventScriptText;
                }
                else
                {
                    Logger.WriteLog(StringDecoder.ResolveString(-1547223895), StringDecoder.ResolveString(-1547223908));
                }

                // The load time is reset even when the query returned nothing and the old name was
                // kept, so the next attempt waits a full period.
                scriptLoadingTime = DateTime.Now.ToFileTime();
            }

            scriptAccessLock.ReleaseLock();
        }


        internal string GetName()
        {
            CacheEntry This = this;
            This.scriptAccessLock.AcquireReaderLock(Timeout.Infinite);
            string eventScriptText = This.scriptText;
            This.scriptAccessLock.ReleaseLock();
            return eventScriptText;
        }
    }
    #endregion Classes
}

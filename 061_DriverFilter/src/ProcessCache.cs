/*
 * Keeps the process name and main module path for each process id in a shared static dictionary
 * under a reader-writer lock. CacheProcess scans the running processes for the id under the writer
 * lock and fills a CachedProcess with whatever it can read. If the dictionary insert itself does
 * not fail, that object is stored even when the lookup failed. GetCachedProcess only reads and
 * returns null for ids that were never cached. Before each insert, the dictionary is emptied whole
 * if it is full or older than the age limit.
 */
using System;

internal static class ProcessCache
{
    /// <summary>
    /// File time of the last age-based clear. It starts at zero, so the first insert always counts
    /// as timed out.
    /// </summary>
    private static long _prcCahceLastRefresh;
    private static readonly System.Threading.ReaderWriterLock PrcCache = new System.Threading.ReaderWriterLock();
    private static System.Collections.Generic.Dictionary<int, CachedProcess> PrcDetailsCache = new System.Collections.Generic.Dictionary<int, CachedProcess>();
    private static int PrcCacheMaxSize = 1024;
    /// <summary>
    /// 9,000,000,000 file-time units of 100 nanoseconds is 900 seconds.
    /// </summary>
    private static long PrcCacheMaxTimeAge = 9000000000L;
    internal static void SetMaxProcessEntries(int value)
    {
        // Zero or negative values are ignored.
        if (value > 0)
            PrcCacheMaxSize = value;
    }
    internal static void SetMaxProcessAgeTicks(long value)
    {
        if (value > 0)
            PrcCacheMaxTimeAge = value;
    }
    private static void PrcCacheClear()
    {
        bool timeout = false;

        if (DateTime.Now.ToFileTime() - _prcCahceLastRefresh > PrcCacheMaxTimeAge)
        {
            timeout = true;
            _prcCahceLastRefresh = DateTime.Now.ToFileTime();
        }

        // With the default limit of 1024, the insert that meets 1024 entries clears them all and
        // then adds its own.
        if (PrcDetailsCache.Count >= PrcCacheMaxSize || timeout)
        {
            PrcDetailsCache.Clear();
        }
    }
    internal static void CacheProcess(int processId)
    {
        CachedProcess prcDetails = new CachedProcess();
        // Both fields start as "-" and keep that value when the process is not found or cannot be
        // read.
        prcDetails.ProcessName = prcDetails.ModulePath = "-";

        PrcCache.AcquireWriterLock(-1);

        try
        {
            if (!PrcDetailsCache.ContainsKey(processId))
            {
                try
                {
                    // GetProcesses lists the processes on the local machine. The loop keeps the
                    // first one whose Id matches and stops.
                    foreach (System.Diagnostics.Process proc in System.Diagnostics.Process.GetProcesses())
                    {
                        if (proc.Id == processId)
                        {
                            prcDetails.ProcessInstance = proc;
                            break;
                        }
                    }

                    if (prcDetails.ProcessInstance != null)
                    {
                        prcDetails.ProcessName = prcDetails.ProcessInstance.ProcessName;

                        // Processes whose name equals Constants.WINDOWS_PROCESS_NAME_MIRROR,
                        // ignoring case, skip the module lookup and keep "-" as their path.
                        if (string.Compare(prcDetails.ProcessName, Constants.WINDOWS_PROCESS_NAME_MIRROR, StringComparison.InvariantCultureIgnoreCase) != 0)
                        {
                            try
                            {
                                // Reading MainModule can throw for some processes. Its own catch
                                // keeps the name that was already found.
                                prcDetails.ModulePath = prcDetails.ProcessInstance.MainModule.FileName;
                            }
                            catch (Exception modulesEx)
                            {
                                Logger.LogEvent("ProcessCache.CacheProcess", "Failed to get process main module for " + prcDetails.ProcessName + ". " + modulesEx.ToString());
                            }
                        }
                    }
                }

                catch (Exception ex)
                {
                    Logger.LogEvent("ProcessCache.CacheProcess", "Failed to put diagnostic info to PrcCache. " + ex.ToString());
                }

                // This runs even after a failed lookup, so a placeholder entry is stored and the
                // id is not looked up again until the next clear.
                PrcCacheClear();
                PrcDetailsCache.Add(processId, prcDetails);
            }
        }
        catch (Exception outerEx)
        {
            Logger.LogEvent("ProcessCache.CacheProcess", "Failed to put diagnostic info to PrcCache. " + outerEx.ToString());
        }
        PrcCache.ReleaseLock();
    }
    /// <summary>
    /// Returns the very object held in the dictionary, or null on a miss. It never calls
    /// CacheProcess.
    /// </summary>
    internal static CachedProcess GetCachedProcess(int processId)
    {
        CachedProcess prcDetails = null;

        PrcCache.AcquireReaderLock(-1);

        try
        {
            if (PrcDetailsCache.ContainsKey(processId))
            {
                CachedProcess currentPrcDetails = PrcDetailsCache[processId];
                prcDetails = currentPrcDetails;
            }
            else
            { 
                Logger.LogEvent("ProcessCache.GetCachedProcess", "Item not found in cache.");
            }
        }
        catch (Exception ex)
        {
            Logger.LogEvent("ProcessCache.GetCachedProcess", "Failed to get process from cache. " + ex.ToString());
        }

        PrcCache.ReleaseLock();

        return prcDetails;
    }
    /// <summary>
    /// ProcessInstance stays null when no running process had the requested id.
    /// </summary>
    internal sealed class CachedProcess
    {
        internal System.Diagnostics.Process ProcessInstance;
        internal string ProcessName;
        internal string ModulePath;
    }
}

/*
 * Turns a list of server names into global catalog connections, grouped by each connection's
 * GetHostName(), trying two routes for each name. Build first asks the named server for its global
 * catalog through GetGC. If that throws, it falls back to GetFromForest, and only when both throw
 * does it record both messages in traceEntries and move on. Successful connections go through
 * AddGCToSet, which keeps one entry per GetName() within each group. The TRACE define keeps the
 * Trace.TraceInformation calls compiled in.
 */
#define TRACE

#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;

using MembershipTracker.AD;
using MembershipTracker.Tracing;

#endregion

internal sealed class GlobalCatalogLocator
{
    /// <summary>
    /// Credentials are passed unchanged to both lookups and to every connection built. An empty
    /// gcNames yields an empty dictionary and an empty traceEntries.
    /// </summary>
    public static Dictionary<string, List<GlobalCatalogConnection>> LocateGlobalCatalogs(IEnumerable<string> gcNames, ADCredentials credentials, out List<string> traceEntries)
    {
        return Build(gcNames, credentials, out traceEntries);
    }

    #region Methods
    private static Dictionary<string, List<GlobalCatalogConnection>> Build(IEnumerable<string> gcNames,  ADCredentials credentials, out List<string> traceEntries)
    {
        // The list is created before the loop, so callers get an empty list rather than null when
        // every name succeeds.
        traceEntries = new List<string>();
        Dictionary<string, List<GlobalCatalogConnection>> result = new Dictionary<string, List<GlobalCatalogConnection>>();
        foreach (string gcName in gcNames)
        {
            GlobalCatalogConnection globalCatalog = null;
            try
            {
                globalCatalog = GetGC(gcName, credentials);
            }
            catch (Exception fromGlobalCatalogException)
            {
                TraceLogger.TraceWarning(String.Format("Failed to add GC {0} from global catalog, " + 
                    "using alternative credentials for trying to add GC from forest. \n " + 
                    "Exception: {1}", gcName, fromGlobalCatalogException));
                try
                {
                    globalCatalog = GetFromForest(gcName, credentials);
                }
                catch (Exception fromForestException)
                {
                    TraceLogger.TraceWarning(String.Format("Failed to add GC {0} from forest. \n Exception: {1}",
                                                           gcName, fromForestException));


                    // Only a double failure reaches traceEntries, as the two messages joined by a
                    // newline. A name that succeeds on the fallback leaves only the warning in the
                    // trace log.
                    traceEntries.Add(fromGlobalCatalogException.Message + Environment.NewLine + fromForestException.Message);
                }
            }

            // Null here means both routes failed, so the name adds nothing to the result.
            if (globalCatalog != null)
            {
                AddGCToSet(result, globalCatalog);
            }
        }

        return result;
    }

    /// <summary>
    /// Gets the GC.
    /// </summary>
    /// <param name="gcName">Name of the GC.</param>
    /// <param name="credentials">The credentials.</param>
    /// <returns></returns>
    private static GlobalCatalogConnection GetGC(string gcName, ADCredentials credentials)
    {
        return new GlobalCatalogConnection(GlobalCatalog.GetGlobalCatalog(new DirectoryContext(DirectoryContextType.DirectoryServer, 
                                                                                     gcName, 
                                                                                     credentials.UserName,
                                                                                     credentials.Password)), credentials);
    }

    /// <summary>
    /// Gets the GC from forest.
    /// </summary>
    /// <param name="forestName">Name of the forest.</param>
    /// <param name="credentials">The credentials.</param>
    /// <returns></returns>
    private static GlobalCatalogConnection GetFromForest(string forestName, ADCredentials credentials)
    {
        // Takes the forest reached through the named server and uses its first global catalog. An
        // empty catalog list throws here, and Build handles that like any other fallback failure.
        return new GlobalCatalogConnection(Forest.GetForest(new DirectoryContext(DirectoryContextType.DirectoryServer, forestName, 
                                                                       credentials.UserName, credentials.Password)).GlobalCatalogs[0], 
                                 credentials);
    }
    #endregion

    private static void AddGCToSet(IDictionary<string, List<GlobalCatalogConnection>> dictionary, GlobalCatalogConnection globalCatalog)
    {
        List<GlobalCatalogConnection> gcFromSameForest;
        // The dictionary uses the default case-sensitive string comparer, so host names that
        // differ only in case form separate groups.
        if (dictionary.TryGetValue(globalCatalog.GetHostName(), out gcFromSameForest))
        {
            // A second connection with an equal GetName() in the same group is dropped without a
            // trace message. For example, two names that both resolve to connection dc1 give a
            // one-item list.
            if (gcFromSameForest.FirstOrDefault(gc => gc.GetName().Equals(globalCatalog.GetName())) == null)
            {
                Trace.TraceInformation("Add gc " + globalCatalog.GetName() + " to new list that will be assigned trackers for forest " + globalCatalog.GetHostName() + " ");
                gcFromSameForest.Add(globalCatalog);
            }
        }
        else
        {
            Trace.TraceInformation("Add gc " + globalCatalog.GetName() + " to new list that will be assigned trackers for forest " + globalCatalog.GetHostName() + " ");
            dictionary.Add(globalCatalog.GetHostName(), new List<GlobalCatalogConnection> { globalCatalog });
        }
    }

}

/*
 * Keeps an in-memory set of application names taken from log records and sends only names not yet
 * in that set to the session database. A record counts only if its action matches one of two
 * ActionLookup.dg codes and its app is non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UAVR.Common;
using Ellavan.UAVR.ServerLib;

internal sealed class ApplicationRegistry
{
    public ApplicationRegistry(SessionDatabase sessionDatabase)
    {
        this.sessionDatabase = sessionDatabase;
    }

    public void RegisterApplications(IEnumerable<LogRecord> sourceRecords)
    {
        List<string> list = ApplicationRegistry.ExtractApplications(sourceRecords).Except(this.knownApplications).ToList<string>();
        if (list.Any<string>())
        {
            // The database is written before the set is updated, so if AddApplications throws,
            // these names stay unknown and are sent again on the next call.
            this.sessionDatabase.AddApplications(list);
            this.knownApplications.UnionWith(list);
        }
    }

    public HashSet<string> GetKnownApplications()
    {
        // Returns the live set, not a copy.
        return this.knownApplications;
    }

    private static IEnumerable<string> ExtractApplications(IEnumerable<LogRecord> records)
    {
        return new HashSet<string>((from app in records.Where(delegate(LogRecord app)
        { return (app.action == ActionLookup.dg(-140176553) || app.action == ActionLookup.dg(-140176561)) && app.app != null; })
        select app.app));
    }

    private readonly SessionDatabase sessionDatabase;

    private readonly HashSet<string> knownApplications = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
}

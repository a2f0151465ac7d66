/*
 * Collects SQL Server trace output into a trace file, and later links detected changes to the
 * trace events that produced them. Run opens two long-lived connections and creates the output
 * writer. For each named trace it then gives a SnapshotScriptWriter a query built from the trace's
 * properties and a time-corrected start date, along with the shared writer, before closing
 * everything and compressing the file. CompareEvent reads the trace files back into _traceEvents
 * and sends each change that lacks an author or time through a type-specific chain of Match
 * methods. Each match goes through ApplyEvent, which stamps the change and records a ChangeKey,
 * and ExpandChange turns the collected keys into one copy of the change per key. RemoveOldTrace
 * looks up server traces by file name and runs a command against each id it finds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using Ellavan.SQLA.Library;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.Library.SQLTrace
{
    /// <summary>
    /// Holds two kinds of state: connection and writer fields used between Run or RemoveOldTrace
    /// and their cleanup, and the loaded trace events plus the collected ChangeKeys used by
    /// CompareEvent and LoadStmtEvents. No member takes a lock, and the matchers read, and in one
    /// place rewrite, the shared _traceEvents entries.
    /// </summary>
    public class TraceCollector
    {
        /// <summary>
        /// Server that every connection is created for; its Name is written into the script
        /// writers, and IsAgMember with GroupId decides which trace file names RemoveOldTrace looks
        /// for.
        /// </summary>
        private readonly IServer _server;

        /// <summary>
        /// Opened by OpenConnections and released by CloseConnections; the query methods in this
        /// class open their own short-lived connections instead.
        /// </summary>
        private ISqlConnectionWrapper _connection;

        /// <summary>
        /// Second long-lived connection, kept open during Run so that TimeCorrection and
        /// AdjustTraceFileName can run their extra queries without opening a connection per trace.
        /// </summary>
        private ISqlConnectionWrapper _timeConnection;

        /// <summary>
        /// Output file for Run and an input of LoadTraceEvents: CreateTraceWriter overwrites it,
        /// WriteTrace reads the previous trace date from it, Finish compresses it, and
        /// LoadTraceEvents adds it to TraceListFile when it is set.
        /// </summary>
        public string TraceFileName;

        /// <summary>
        /// Created by CreateTraceWriter with AutoFlush on and passed by reference to each script
        /// writer; it stays null if Run fails before creating it, which Finish checks.
        /// </summary>
        private StreamWriter _traceWriter = null;

        /// <summary>
        /// One script writer per trace kind; WriteTraces uses this one for traceName, and
        /// WriteTrace fills its login, application, database, object and text fields from the
        /// server's trace property rows.
        /// </summary>
        private SnapshotScriptWriter _allScriptWriter = new SnapshotScriptWriter(TraceLogType.All);

        /// <summary>
        /// Used for traceFilterName and configured by WriteTrace the same way as the other two
        /// writers.
        /// </summary>
        private SnapshotScriptWriter _filteredScriptWriter = new SnapshotScriptWriter(TraceLogType.Filtered);

        /// <summary>
        /// Used for traceStmtName and configured by WriteTrace the same way as the other two
        /// writers.
        /// </summary>
        private SnapshotScriptWriter _stmtScriptWriter = new SnapshotScriptWriter(TraceLogType.Stmt);

        /// <summary>
        /// Exception messages from Run and RemoveOldTrace are appended here with no separator, so
        /// it stays null until the first failure and can hold several messages run together.
        /// </summary>
        public string Warning;

        /// <summary>
        /// SQLTraceEvent objects parsed by LoadTraceEvents, in file order; every Match method scans
        /// the whole list linearly and casts each entry. Entries are only ever added, so repeated
        /// loads keep the earlier events, and MatchStatementTarget can rewrite an entry's path in
        /// place.
        /// </summary>
        private ArrayList _traceEvents = new ArrayList();
        /// <summary>
        /// Attribution keys for the change being processed: CompareEvent clears the set before each
        /// change, ApplyEvent adds to it, and ExpandChange emits one copy per key. KeyComparer
        /// decides which keys count as duplicates.
        /// </summary>
        private HashSet<ChangeKey> _changeKeys = new HashSet<ChangeKey>(new KeyComparer());
        /// <summary>
        /// Copied into each script writer's rowCount by WriteTrace.
        /// </summary>
        public int Lcid;
        /// <summary>
        /// Trace files to read back; LoadTraceEvents skips entries whose file does not exist and
        /// appends TraceFileName to this list on every call where it is set.
        /// </summary>
        public List<string> TraceListFile = new List<string>();
        /// <summary>
        /// First culture that ParseDate tries. It starts as the culture for LCID 1033 and is
        /// replaced by whichever culture last parsed a date in the fallback search, so later dates
        /// in the same format parse on the first try.
        /// </summary>
        private CultureInfo _dateCulture = new CultureInfo(1033);
        /// <summary>
        /// Source of every connection wrapper; each query method creates, opens, closes and
        /// disposes its own.
        /// </summary>
        private readonly ConnectionFactory _connectionFactory;


        /// <summary>
        /// Leaves _server and _connectionFactory null. Run and RemoveOldTrace call
        /// _connectionFactory.CreateConnection, so they need the other constructor; CompareEvent
        /// and LoadStmtEvents use neither field.
        /// </summary>
        public TraceCollector()
        {

        }

        /// <summary>
        /// Both dependencies are stored as given; nothing is opened until Run or RemoveOldTrace is
        /// called.
        /// </summary>
        public TraceCollector(IServer server, ConnectionFactory connectionFactory)
        {
            _server = server;
            _connectionFactory = connectionFactory;
        }

        public string pathToLog = string.Empty;

        /// <summary>
        /// Collects one trace snapshot: it opens the two long-lived connections, creates the output
        /// file and writes each trace whose name is non-empty. Any exception stops the remaining
        /// steps and its message is appended to Warning. Finish still runs, so the connections are
        /// closed and TraceFileName is compressed even after a failure.
        /// </summary>
        public void Run(System.String traceName, System.String traceFilterName, System.String traceStmtName, System.Int32 traceCountFile, int prevTraceVersion, int currentTraceVersion, bool firstCollection)
        {
            try
            {
                // Order matters: the connections must exist before WriteTrace's TimeCorrection and
                // AdjustTraceFileName use _timeConnection, and the writer must exist before
                // ExecuteAndWrite receives it.
                OpenConnections();
                CreateTraceWriter();
                WriteTraces(traceName, traceFilterName, traceStmtName, traceCountFile, firstCollection);
            }
            catch (Exception ex)
            {
                Warning += ex.Message;
            }

            // Placed outside the try so that cleanup and compression happen on success and failure
            // alike.
            Finish();
        }

        /// <summary>
        /// Deals with the server-side traces left by an earlier collection whose files live in
        /// oldPathToLog. One file path is built per trace kind, and each is passed to CloseTrace,
        /// which looks up the trace id by file name and acts only when it finds one. Failures are
        /// appended to Warning, and the connections are closed afterwards either way.
        /// </summary>
        public void RemoveOldTrace(string oldPathToLog)
        {
            try
            {
                string traceFile;
                string stmtTraceFile;
                string statisticsTraceFile;
                OpenConnections();
                // When _server.IsAgMember is set, each name is a per-kind prefix, then
                // _server.GroupId, then a common suffix, so each group's files are found
                // separately; otherwise three fixed names are used.
                if (_server.IsAgMember)
                {
                    traceFile = GetDefaultServerPathOldTraceFile(oldPathToLog, ResourceStrings2.GetString(-49771503) + _server.GroupId + ResourceStrings2.GetString(-49771265));
                    stmtTraceFile = GetDefaultServerPathOldTraceFile(oldPathToLog, ResourceStrings2.GetString(-49771319) + _server.GroupId + ResourceStrings2.GetString(-49771265));
                    statisticsTraceFile = GetDefaultServerPathOldTraceFile(oldPathToLog, ResourceStrings2.GetString(-49771348) + _server.GroupId + ResourceStrings2.GetString(-49771265));
                }
                else
                {
                    traceFile = GetDefaultServerPathOldTraceFile(oldPathToLog, ResourceStrings2.GetString(-49771343));
                    stmtTraceFile = GetDefaultServerPathOldTraceFile(oldPathToLog, ResourceStrings2.GetString(-49771375));
                    statisticsTraceFile = GetDefaultServerPathOldTraceFile(oldPathToLog, ResourceStrings2.GetString(-49773746));
                }
                // Each CloseTrace call opens its own connection and logs its own errors, so a
                // failure on one file does not stop the other two.
                CloseTrace(traceFile);
                CloseTrace(stmtTraceFile);
                CloseTrace(statisticsTraceFile);
            }
            catch (Exception ex)
            {
                Warning += ex.Message;
            }

            CloseConnections();
        }

        /// <summary>
        /// Path.Combine joins the folder and the file name, adding a directory separator only when
        /// the folder lacks one; a rooted fileName replaces the folder.
        /// </summary>
        private static string GetDefaultServerPathOldTraceFile(string folder, string fileName)
        {
            return Path.Combine(folder, fileName);
        }

        public List<System.Collections.Generic.KeyValuePair<System.Guid, Ellavan.SQLA.Library.Common.SQLChange>> CompareEvent(List<System.Collections.Generic.KeyValuePair<System.Guid, Ellavan.SQLA.Library.Common.SQLChange>> arr, string pathPatch, Ellavan.Spa.Common.CancellationToken cancellationToken)
        {
            // Checked before anything is loaded, so a cancelled request does no file work.
            cancellationToken.ThrowIfCancellationRequested();
            if (arr == null)
            {
                // A null input gives null rather than an empty list, so callers have to tell the
                // two apart.
                return null;
            }
            // pathPatch is forwarded so that event paths are moved onto the same prefix as the
            // changes before any comparison.
            if (!LoadTraceEvents(pathPatch, cancellationToken))
            {
                // Returns an empty list, not null, when reading fails, so an unreadable trace
                // looks the same as a trace with no qualifying changes.
                return new List<KeyValuePair<Guid, SQLChange>>();
            }

            List<KeyValuePair<Guid, SQLChange>> result = new List<KeyValuePair<Guid, SQLChange>>();

            for (int index = 0; index < arr.Count; index++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                Ellavan.SQLA.Library.Common.SQLChange change = arr[index].Value;

                // Only changes that lack an author or a time are processed; a change that already
                // has both is skipped and does not appear in the result.
                if (string.IsNullOrEmpty(change.ChangedBy) || change.@when == DateTime.MinValue)
                {
                    // Cleared for each change so that ApplyEvent collects keys for this change
                    // only; ExpandChange reads the set right after processing.
                    _changeKeys.Clear();
                    try
                    {
                        // Unescaped before matching because the matchers compare it with event
                        // paths that LoadTraceEvents has already unescaped.
                        change.strObjectPath = PrivaLio.AD_Utils.UnescapeString(change.strObjectPath);
                        // Change types other than add, modify and remove fall through untouched
                        // and are still expanded below; with no keys collected, ExpandChange
                        // yields the change once, as it was.
                        switch (change.ctChangeType)
                        {
                            case Ellavan.SQLA.Library.Common.ChangeType.ctAdd:
                                // The processed change is stored back into arr, so the caller's
                                // list sees the fields ApplyEvent set even though arr itself is
                                // not returned.
                                arr[index] = new KeyValuePair<Guid, Ellavan.SQLA.Library.Common.SQLChange>(arr[index].Key, ProcessAdded(change));
                                break;
                            case Ellavan.SQLA.Library.Common.ChangeType.ctModify:
                                arr[index] = new KeyValuePair<Guid, Ellavan.SQLA.Library.Common.SQLChange>(arr[index].Key, ProcessModified(change));
                                break;
                            case Ellavan.SQLA.Library.Common.ChangeType.ctRemove:
                                arr[index] = new KeyValuePair<Guid, Ellavan.SQLA.Library.Common.SQLChange>(arr[index].Key, ProcessRemoved(change));
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A parsing or lookup failure in any matcher is only logged; the change is
                        // still expanded with whatever keys were collected before the failure.
                        System.Diagnostics.Trace.TraceInformation(ResourceStrings2.GetString(-49773787), ex);
                    }
                    // Example: if matching collected keys for two different logins, two entries
                    // sharing arr[index].Key are added, each with its own ChangedBy and time.
                    result.AddRange(ExpandChange(arr[index]));
                }
            }

            return result;
        }

        private IEnumerable<KeyValuePair<Guid, SQLChange>> ExpandChange(KeyValuePair<Guid, SQLChange> source)
        {
            if (_changeKeys.Count == 0)
            {
                // No break follows, but the loop below does nothing when the set is empty, so
                // exactly one item is yielded in that case.
                yield return source;
            }
            foreach (ChangeKey key in _changeKeys)
            {
                // A separate ShallowCopy per key keeps the author fields of different keys apart.
                SQLChange copy = source.Value.ShallowCopy();
                copy.ChangedBy = key.GetName();
                copy.@when = key.GetModified();
                copy.WhenChanged = Ellavan.SQLA.Common.Utils.Repository_Utils.DateTimeToString(key.GetModified());
                copy.Workstation = key.GetDescription();
                copy.ApplicationName = key.GetCategory();
                yield return new KeyValuePair<Guid, SQLChange>(source.Key, copy);
            }
        }

        /// <summary>
        /// Loads the trace files without moving paths to a new prefix and returns, in file order,
        /// the events whose strObjectType equals either of two fixed type names, ignoring case.
        /// Returns an empty list if loading fails.
        /// </summary>
        public List<SQLTraceEvent> LoadStmtEvents(Ellavan.Spa.Common.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            List<SQLTraceEvent> result = new List<SQLTraceEvent>();
            if (!LoadTraceEvents(null, cancellationToken))
            {
                return result;
            }
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];

                if (traceEvent.strObjectType.Equals(ResourceStrings2.GetString(-49773813), StringComparison.OrdinalIgnoreCase) || traceEvent.strObjectType.Equals(ResourceStrings2.GetString(-49773802), StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(traceEvent);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads every trace file into _traceEvents and returns false only when an unexpected error
        /// escapes the per-file handling. Each line is split on '#': field 0 is the object guid,
        /// field 1 the object path, and the later fields are key~value pairs. The recognised keys
        /// fill the type, SetType, who, when, details, workstation and application name. Every
        /// value is unescaped, and all but the guid and path are also trimmed. Cancellation is
        /// rethrown from both catch blocks so callers can stop a long read.
        /// </summary>
        private bool LoadTraceEvents(string pathPatch, Ellavan.Spa.Common.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // TraceFileName is read together with any files a caller has already put in
                // TraceListFile.
                if (!String.IsNullOrEmpty(TraceFileName))
                {
                    TraceListFile.Add(TraceFileName);
                }
                for (int fileIndex = 0; fileIndex < TraceListFile.Count; fileIndex++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Missing files are skipped silently, so a list of absent files still returns
                    // true and loads no events.
                    if (!File.Exists(TraceListFile[fileIndex]))
                    {
                        continue;
                    }
                    try
                    {
                        // Each file is read through Zipper.ReadFile with the same encoding
                        // CreateTraceWriter writes with. A malformed line, such as one with fewer
                        // than two '#' fields, throws and ends reading that file, keeping the
                        // events already added from it.
                        foreach (string line in Zipper.ReadFile(TraceListFile[fileIndex], Globals.TraceFileEncoding))
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            SQLTraceEvent traceEvent = new SQLTraceEvent();

                            // Values are unescaped only after the line has been split on '#' and
                            // each pair on '~'.
                            string[] fields = line.Split('#');

                            traceEvent.strObjectGuid = PrivaLio.AD_Utils.UnescapeString(fields[0]);
                            string objectPath = PrivaLio.AD_Utils.UnescapeString(fields[1]);
                            // When pathPatch is given and a fixed marker occurs after the start of
                            // the path, everything before the marker is replaced. Example: PREFIX
                            // + marker + REST with pathPatch NEW becomes NEW + marker + REST; a
                            // path without the marker, or one starting with it, is kept.
                            if (!string.IsNullOrEmpty(pathPatch))
                            {
                                int index;
                                if ((index = objectPath.IndexOf(ResourceStrings2.GetString(-49799912))) > 0)
                                {
                                    objectPath = pathPatch + objectPath.Substring(index);
                                }
                            }

                            traceEvent.strObjectPath = objectPath;

                            // Fields after the path are optional and may come in any order. Empty
                            // fields, fields that do not have exactly one '~' and unknown keys are
                            // ignored, so a value that itself contains '~' is dropped.
                            for (int fieldIndex = 2; fieldIndex < fields.Length; fieldIndex++)
                            {
                                string field = fields[fieldIndex];
                                if (field.Length > 0)
                                {
                                    string[] pair = field.Split('~');
                                    if (pair.Length == 2)
                                    {
                                        string key = pair[0];
                                        if (key == ResourceStrings2.GetString(-49799416))
                                        {
                                            traceEvent.strObjectType = PrivaLio.AD_Utils.UnescapeString(pair[1]).Trim();
                                        }
                                        else if (key == ResourceStrings2.GetString(-49773600))
                                        {
                                            traceEvent.SetType(PrivaLio.AD_Utils.UnescapeString(pair[1]).Trim());
                                        }
                                        else if (key == ResourceStrings2.GetString(-49802863))
                                        {
                                            traceEvent.who = PrivaLio.AD_Utils.UnescapeString(pair[1]).Trim();
                                        }
                                        else if (key == ResourceStrings2.GetString(-49773582))
                                        {
                                            traceEvent.@when = PrivaLio.AD_Utils.UnescapeString(pair[1]).Trim();
                                        }
                                        else if (key == ResourceStrings2.GetString(-49773625))
                                        {
                                            traceEvent.details = PrivaLio.AD_Utils.UnescapeString(pair[1]).Trim();
                                        }
                                        else if (key == ResourceStrings2.GetString(-49802522))
                                        {
                                            traceEvent.workstation = PrivaLio.AD_Utils.UnescapeString(pair[1]).Trim();
                                        }
                                        else if (key == ResourceStrings2.GetString(-49773611))
                                        {
                                            traceEvent.appName = PrivaLio.AD_Utils.UnescapeString(pair[1]).Trim();
                                        }
                                    }
                                }
                            }
                            // Added even when some keys were missing; unset text fields keep
                            // SQLTraceEvent's defaults.
                            _traceEvents.Add(traceEvent);
                        }
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex)
                    {
                        // Per-file errors are only logged, so one bad file does not stop the
                        // others and the method still reports success.
                        System.Diagnostics.Trace.TraceInformation(ResourceStrings2.GetString(-49773661) + ex);
                    }
                }
                return true;
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception) { return false; }
        }

        private SQLChange ProcessAdded(SQLChange change)
        {
            string type = change.strObjectType;
            if (type == ResourceStrings2.GetString(-49782362))
            {
                MatchByPath(change);
            }
            else if (type == ResourceStrings2.GetString(-49780789)
                || type == ResourceStrings2.GetString(-49780120)
                || type == ResourceStrings2.GetString(-49781164)
                || type == ResourceStrings2.GetString(-49782214)
                || type == ResourceStrings2.GetString(-49778742)
                || type == ResourceStrings2.GetString(-49780205)
                || type == ResourceStrings2.GetString(-49779127)
                || type == ResourceStrings2.GetString(-49776714)
                || type == ResourceStrings2.GetString(-49776973))
            {
                // These types are matched only by change type, object type and exact path.
                MatchByDetails(change);
            }
            else if (type == ResourceStrings2.GetString(-49779437)
                || type == ResourceStrings2.GetString(-49782037)
                || type == ResourceStrings2.GetString(-49779370)
                || type == ResourceStrings2.GetString(-49778814))
            {
                // Path match first, then rename events that mention the object's name.
                MatchByPath(change);
                MatchRenames(change);
            }
            else if (type == ResourceStrings2.GetString(-49782063))
            {
                // Details match on the exact path, then modify events on a fixed parent type, then
                // renames.
                MatchByDetails(change);
                MatchModifiedParent(change, ResourceStrings2.GetString(-49782037));
                MatchRenames(change);
            }
            else if (type == ResourceStrings2.GetString(-49782497))
            {
                // Membership additions use the first-outcome comparison over add events on the
                // parent, then parent modify events.
                MatchAddedMembership(change);
                MatchModifiedParent(change, ResourceStrings2.GetString(-49782037));
            }
            else if (type == ResourceStrings2.GetString(-49782068))
            {
                // Same pattern for modified memberships, using modify events on the parent.
                MatchModifiedMembership(change);
                MatchModifiedParent(change, ResourceStrings2.GetString(-49782037));
            }
            else if (type == ResourceStrings2.GetString(-49780527)
                || type == ResourceStrings2.GetString(-49781953))
            {
                // Path, renames, then modify events of a different parent type; because the parent
                // step runs last, its time and workstation are the ones left on the change when it
                // matches.
                MatchByPath(change);
                MatchRenames(change);
                MatchModifiedParent(change, ResourceStrings2.GetString(-49779437));
            }
            else if (type == ResourceStrings2.GetString(-49779620)
                || type == ResourceStrings2.GetString(-49781884))
            {
                // Same three matchers in another order, so here a rename match, when found, leaves
                // the final stamp.
                MatchByPath(change);
                MatchModifiedParent(change, ResourceStrings2.GetString(-49779437));
                MatchRenames(change);
            }
            else if (type == ResourceStrings2.GetString(-49782180)
                || type == ResourceStrings2.GetString(-49778665))
            {
                // These types need a same-path event only.
                MatchByPath(change);
            }

            return change;
        }

        /// <summary>
        /// Routes a modified object to a per-type handler. Most handlers walk the change's details
        /// and pick a matcher by property name; the rest combine the path, details, object-id and
        /// rename matchers. Types with no branch get no match, so ExpandChange later yields them
        /// unchanged.
        /// </summary>
        private SQLChange ProcessModified(SQLChange change)
        {
            string type = change.strObjectType;
            if (type == ResourceStrings2.GetString(-49782362))
            {
                // Handled detail by detail; the property name decides the search.
                ProcessModifiedDefinition(change);
            }
            else if (type == ResourceStrings2.GetString(-49780789))
            {
                ProcessModifiedStateFlags(change);
            }
            else if (type == ResourceStrings2.GetString(-49780120))
            {
                ProcessModifiedProperty(change);
            }
            else if (type == ResourceStrings2.GetString(-49781164))
            {
                ProcessModifiedMembers(change);
            }
            else if (type == ResourceStrings2.GetString(-49782214))
            {
                ProcessModifiedGrantsAndFlags(change);
            }
            else if (type == ResourceStrings2.GetString(-49778742))
            {
                ProcessModifiedGrantsAndText(change);
            }
            else if (type == ResourceStrings2.GetString(-49780205))
            {
                ProcessModifiedGrants(change);
            }
            else if (type == ResourceStrings2.GetString(-49779127))
            {
                ProcessModifiedStatements(change);
            }
            else if (type == ResourceStrings2.GetString(-49782037))
            {
                // Any same-path event counts, and rename events are added on top.
                ProcessModifiedDetails(change);
                MatchRenames(change);
            }
            else if (type == ResourceStrings2.GetString(-49782068))
            {
                // Parent modify events are looked for before same-path events for this type.
                MatchModifiedParent(change, ResourceStrings2.GetString(-49782037));
                MatchByPath(change);
            }
            else if (type == ResourceStrings2.GetString(-49782063))
            {
                ProcessModifiedSchemaWithRename(change);
            }
            else if (type == ResourceStrings2.GetString(-49779437))
            {
                ProcessModifiedSettings(change);
                MatchRenames(change);
            }
            else if (type == ResourceStrings2.GetString(-49780527))
            {
                // Any same-path event first, then the permission-specific handlers, then renames.
                MatchByDetails(change);
                ProcessModifiedPermissions(change);
                MatchRenames(change);
            }
            else if (type == ResourceStrings2.GetString(-49780853))
            {
                ProcessModifiedOptions(change);
            }
            else if (type == ResourceStrings2.GetString(-49781953))
            {
                // Details, then path with wildcards allowed, then renames; each step adds keys
                // independently.
                ProcessModifiedOwnedDetails(change);
                MatchByPath(change);
                MatchRenames(change);
            }
            else if (type == ResourceStrings2.GetString(-49779620))
            {
                ProcessModifiedByObjectPath(change);
                MatchRenames(change);
            }
            else if (type == ResourceStrings2.GetString(-49781884))
            {
                ProcessModifiedByContainerPath(change);
                MatchRenames(change);
            }
            else if (type == ResourceStrings2.GetString(-49782180))
            {
                ProcessModifiedByItemPath(change);
            }
            else if (type == ResourceStrings2.GetString(-49776714))
            {
                // Four matchers run in turn for this type.
                ProcessModifiedWithObjectId(change);
            }
            else if (type == ResourceStrings2.GetString(-49778665))
            {
                ProcessModifiedPathAndObjectId(change);
            }
            else if (type == ResourceStrings2.GetString(-49776973))
            {
                ProcessModifiedDetailsAndObjectId(change);
            }
            else if (type == ResourceStrings2.GetString(-49779370))
            {
                ProcessModifiedWithRename(change);
            }
            else if (type == ResourceStrings2.GetString(-49778814))
            {
                ProcessModifiedByPath(change);
            }

            return change;
        }

        /// <summary>
        /// Routes removed objects in the same way as ProcessAdded, with some differences. Three
        /// types match only by details, parent modify events are looked for under different parent
        /// types, and three types also try MatchByObjectId. Each branch only adds keys and stamps
        /// fields; none removes anything from the change.
        /// </summary>
        private SQLChange ProcessRemoved(SQLChange change)
        {
            string type = change.strObjectType;
            if (type == ResourceStrings2.GetString(-49782362))
            {
                // Removal of this type is matched by path only.
                MatchByPath(change);
            }
            else if (type == ResourceStrings2.GetString(-49780789)
                || type == ResourceStrings2.GetString(-49780120)
                || type == ResourceStrings2.GetString(-49781164))
            {
                MatchByDetails(change);
            }
            else if (type == ResourceStrings2.GetString(-49782214)
                || type == ResourceStrings2.GetString(-49778742)
                || type == ResourceStrings2.GetString(-49780205)
                || type == ResourceStrings2.GetString(-49779127))
            {
                // Details match, then modify events on the first parent type.
                MatchByDetails(change);
                MatchModifiedParent(change, ResourceStrings2.GetString(-49782362));
            }
            else if (type == ResourceStrings2.GetString(-49779437)
                || type == ResourceStrings2.GetString(-49782037)
                || type == ResourceStrings2.GetString(-49779370)
                || type == ResourceStrings2.GetString(-49778814))
            {
                // Path, parent modify events and renames, in that order.
                MatchByPath(change);
                MatchModifiedParent(change, ResourceStrings2.GetString(-49782362));
                MatchRenames(change);
            }
            else if (type == ResourceStrings2.GetString(-49782063))
            {
                MatchByDetails(change);
                MatchModifiedParent(change, ResourceStrings2.GetString(-49782037));
                MatchRenames(change);
            }
            else if (type == ResourceStrings2.GetString(-49782497))
            {
                MatchAddedMembership(change);
                MatchModifiedParent(change, ResourceStrings2.GetString(-49782037));
            }
            else if (type == ResourceStrings2.GetString(-49782068))
            {
                MatchModifiedMembership(change);
                MatchModifiedParent(change, ResourceStrings2.GetString(-49782037));
            }
            else if (type == ResourceStrings2.GetString(-49780527)
                || type == ResourceStrings2.GetString(-49781953))
            {
                MatchByPath(change);
                MatchRenames(change);
                MatchModifiedParent(change, ResourceStrings2.GetString(-49779437));
            }
            else if (type == ResourceStrings2.GetString(-49779620)
                || type == ResourceStrings2.GetString(-49781884))
            {
                MatchByPath(change);
                MatchModifiedParent(change, ResourceStrings2.GetString(-49779437));
                MatchRenames(change);
            }
            else if (type == ResourceStrings2.GetString(-49782180))
            {
                MatchByPath(change);
            }
            else if (type == ResourceStrings2.GetString(-49776714))
            {
                // Both the details search and the object-id search run, and each contributes keys.
                MatchByDetails(change);
                MatchByObjectId(change);
            }
            else if (type == ResourceStrings2.GetString(-49778665))
            {
                MatchByPath(change);
                MatchByObjectId(change);
            }
            else if (type == ResourceStrings2.GetString(-49776973))
            {
                MatchByObjectId(change);
            }

            return change;
        }

        /// <summary>
        /// Handles detail-level modifications for one object type. Each detail's old and new values
        /// are unescaped in place, so the detail list itself is rewritten. The property name picks
        /// the matcher: exact names search the details text, and names containing certain fragments
        /// go to the statement, alter, grant or quoted-name matchers. Only the first branch that
        /// fits a detail runs.
        /// </summary>
        private void ProcessModifiedDefinition(SQLChange change)
        {
            foreach (SQLChangeDetail detail in change.arrDetails)
            {
                detail.strNewVal = PrivaLio.AD_Utils.UnescapeString(detail.strNewVal);
                detail.strOldVal = PrivaLio.AD_Utils.UnescapeString(detail.strOldVal);
                // Exact name, ignoring case; the fragment tests below use Contains on the
                // lowercased name, so their order decides which one wins when several fit.
                if (detail.strPropName.Equals(ResourceStrings2.GetString(-49781611), StringComparison.OrdinalIgnoreCase))
                {
                    // The search text is a fixed prefix joined to the new value, so only events
                    // whose details mention the new definition match.
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49773683) + detail.strNewVal);
                }
                else if (detail.strPropName.Equals(ResourceStrings2.GetString(-49781534), StringComparison.OrdinalIgnoreCase))
                {
                    // The search text is the property name itself.
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49781534));
                }
                else if (detail.strPropName.ToLower().Contains(ResourceStrings2.GetString(-49773696)))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49782746));
                }
                else if (detail.strPropName.ToLower().Contains(ResourceStrings2.GetString(-49773972)))
                {
                    // Both values are passed so that either the new or the old form can identify
                    // the event.
                    change = MatchStatementTarget(change, detail.strNewVal, detail.strOldVal);
                }
                else if (detail.strPropName.ToLower().Contains(ResourceStrings2.GetString(-49773954)))
                {
                    change = MatchAlterStatement(change, detail.strNewVal, detail.strOldVal);
                }
                else if (detail.strPropName.ToLower().Contains(ResourceStrings2.GetString(-49774004)))
                {
                    change = MatchGrantStatement(change, detail.strNewVal, detail.strOldVal);
                }
                else if (detail.strPropName.ToLower().Contains(ResourceStrings2.GetString(-49773994)))
                {
                    change = MatchQuotedName(change, detail.strPropName);
                }
            }
        }

        /// <summary>
        /// Maps each state-flag property to a fixed search text for MatchByDetails. For the first
        /// property the text also depends on whether the new value equals a fixed string, and one
        /// property uses MatchStatementValues with both values instead.
        /// </summary>
        private void ProcessModifiedStateFlags(SQLChange change)
        {
            foreach (SQLChangeDetail detail in change.arrDetails)
            {
                detail.strNewVal = PrivaLio.AD_Utils.UnescapeString(detail.strNewVal);
                detail.strOldVal = PrivaLio.AD_Utils.UnescapeString(detail.strOldVal);
                // Property names are compared exactly and case-sensitively in this handler, except
                // in the last branch.
                if (detail.strPropName == ResourceStrings2.GetString(-49767815))
                {
                    // The new value chooses between two search texts.
                    if (detail.strNewVal == ResourceStrings2.GetString(-49803522))
                    {
                        change = MatchByDetails(change, ResourceStrings2.GetString(-49774046));
                    }
                    else
                    {
                        change = MatchByDetails(change, ResourceStrings2.GetString(-49774032));
                    }
                }
                else if (detail.strPropName == ResourceStrings2.GetString(-49767858))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49774073));
                }
                else if (detail.strPropName == ResourceStrings2.GetString(-49767849))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49773841));
                }
                else if (detail.strPropName == ResourceStrings2.GetString(-49767918))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49773833));
                }
                else if (detail.strPropName == ResourceStrings2.GetString(-49767924))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49773857));
                }
                else if (detail.strPropName == ResourceStrings2.GetString(-49767828))
                {
                    change = MatchStatementValues(change, detail.strNewVal, detail.strOldVal);
                }
                else if (detail.strPropName == ResourceStrings2.GetString(-49767732))
                {
                    // After matching, this detail is rewritten: its property name becomes the
                    // search text and both values are cleared, so the change carries a normalised
                    // name and no values for this detail.
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49773909));
                    detail.strPropName = ResourceStrings2.GetString(-49773909);
                    detail.strOldVal = null;
                    detail.strNewVal = null;
                }
                else if (detail.strPropName.Equals(ResourceStrings2.GetString(-49781534), StringComparison.OrdinalIgnoreCase))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49781534));
                }
            }
        }

        /// <summary>
        /// Only two property names lead to a match; other details are still unescaped in place but
        /// add no keys.
        /// </summary>
        private void ProcessModifiedProperty(SQLChange change)
        {
            foreach (SQLChangeDetail detail in change.arrDetails)
            {
                detail.strNewVal = PrivaLio.AD_Utils.UnescapeString(detail.strNewVal);
                detail.strOldVal = PrivaLio.AD_Utils.UnescapeString(detail.strOldVal);
                if (detail.strPropName == ResourceStrings2.GetString(-49767771))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49773896));
                }
                else if (detail.strPropName.Equals(ResourceStrings2.GetString(-49781534), StringComparison.OrdinalIgnoreCase))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49781534));
                }
            }
        }

        /// <summary>
        /// Values are unescaped and passed through RemoveString, which strips one leading and one
        /// trailing wrapper character, before the list matcher splits them on ';'.
        /// </summary>
        private void ProcessModifiedMembers(SQLChange change)
        {
            foreach (SQLChangeDetail detail in change.arrDetails)
            {
                detail.strNewVal = RemoveString(PrivaLio.AD_Utils.UnescapeString(detail.strNewVal));
                detail.strOldVal = RemoveString(PrivaLio.AD_Utils.UnescapeString(detail.strOldVal));
                if (detail.strPropName == ResourceStrings2.GetString(-49767720))
                {
                    change = MatchListStatement(change, detail.strNewVal, detail.strOldVal);
                }
                else if (detail.strPropName.Equals(ResourceStrings2.GetString(-49781534), StringComparison.OrdinalIgnoreCase))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49781534));
                }
            }
        }

        /// <summary>
        /// Path match first, then renames; both add keys independently.
        /// </summary>
        private void ProcessModifiedByPath(SQLChange change)
        {
            MatchByPath(change);
            MatchRenames(change);
        }

        /// <summary>
        /// Grant and membership details. Grants are matched against events of a fixed grant type on
        /// any path, memberships against member statements, and two exact property names against
        /// fixed details text.
        /// </summary>
        private void ProcessModifiedGrantsAndFlags(SQLChange change)
        {
            foreach (SQLChangeDetail detail in change.arrDetails)
            {
                detail.strNewVal = RemoveString(PrivaLio.AD_Utils.UnescapeString(detail.strNewVal));
                detail.strOldVal = RemoveString(PrivaLio.AD_Utils.UnescapeString(detail.strOldVal));
                if (detail.strPropName == ResourceStrings2.GetString(-49767782))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49773944));
                }
                else if (detail.strPropName.ToLower().Contains(ResourceStrings2.GetString(-49774004)))
                {
                    // Typed grants ignore the change's own object type and path; see
                    // MatchTypedGrant.
                    change = MatchTypedGrant(change, detail.strNewVal, detail.strOldVal);
                }
                else if (detail.strPropName == ResourceStrings2.GetString(-49767750))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49773930));
                }
                else if (detail.strPropName.ToLower().Contains(ResourceStrings2.GetString(-49774235)))
                {
                    change = MatchMemberStatement(change, detail.strNewVal, detail.strOldVal);
                }
                else if (detail.strPropName.Equals(ResourceStrings2.GetString(-49781534), StringComparison.OrdinalIgnoreCase))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49781534));
                }
            }
        }

        /// <summary>
        /// Same shape as ProcessModifiedGrantsAndFlags, plus two fragments matched through the
        /// details text. The fragment checks run on the lowercased property name in the order
        /// shown, so a name containing several fragments takes the first.
        /// </summary>
        private void ProcessModifiedGrantsAndText(SQLChange change)
        {
            foreach (SQLChangeDetail detail in change.arrDetails)
            {
                detail.strNewVal = RemoveString(PrivaLio.AD_Utils.UnescapeString(detail.strNewVal));
                detail.strOldVal = RemoveString(PrivaLio.AD_Utils.UnescapeString(detail.strOldVal));
                if (detail.strPropName.ToLower().Contains(ResourceStrings2.GetString(-49774004)))
                {
                    change = MatchTypedGrant(change, detail.strNewVal, detail.strOldVal);
                }
                else if (detail.strPropName.ToLower().Contains(ResourceStrings2.GetString(-49779083)))
                {
                    // The search text is a fixed prefix alone, so any same-path event whose
                    // details contain it counts.
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49773683));
                }
                else if (detail.strPropName.ToLower().Contains(ResourceStrings2.GetString(-49774223)))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49774270));
                }
                else if (detail.strPropName.ToLower().Contains(ResourceStrings2.GetString(-49774235)))
                {
                    change = MatchMemberStatement(change, detail.strNewVal, detail.strOldVal);
                }
                else if (detail.strPropName.Equals(ResourceStrings2.GetString(-49781534), StringComparison.OrdinalIgnoreCase))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49781534));
                }
            }
        }

        /// <summary>
        /// Grant handler for another type; the grant fragment is checked before the exact property
        /// name, so a property matching both takes the grant path.
        /// </summary>
        private void ProcessModifiedGrants(SQLChange change)
        {
            foreach (SQLChangeDetail detail in change.arrDetails)
            {
                detail.strNewVal = RemoveString(PrivaLio.AD_Utils.UnescapeString(detail.strNewVal));
                detail.strOldVal = RemoveString(PrivaLio.AD_Utils.UnescapeString(detail.strOldVal));
                if (detail.strPropName.ToLower().Contains(ResourceStrings2.GetString(-49774004)))
                {
                    change = MatchTypedGrant(change, detail.strNewVal, detail.strOldVal);
                }
                else if (detail.strPropName == ResourceStrings2.GetString(-49767782))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49773944));
                }
                else if (detail.strPropName.ToLower().Contains(ResourceStrings2.GetString(-49774235)))
                {
                    change = MatchMemberStatement(change, detail.strNewVal, detail.strOldVal);
                }
                else if (detail.strPropName.Equals(ResourceStrings2.GetString(-49781534), StringComparison.OrdinalIgnoreCase))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49781534));
                }
            }
        }

        /// <summary>
        /// Values are unescaped and trimmed, without RemoveString. For the text property, a loose
        /// details match is followed by two exact matches against prefix + new value and prefix +
        /// old value, so an event recording either version adds a key.
        /// </summary>
        private void ProcessModifiedStatements(SQLChange change)
        {
            foreach (SQLChangeDetail detail in change.arrDetails)
            {
                detail.strNewVal = PrivaLio.AD_Utils.UnescapeString(detail.strNewVal).Trim();
                detail.strOldVal = PrivaLio.AD_Utils.UnescapeString(detail.strOldVal).Trim();
                if (detail.strPropName.ToLower().Contains(ResourceStrings2.GetString(-49774004)))
                {
                    change = MatchGrantStatement(change, detail.strNewVal, detail.strOldVal);
                }
                else if (detail.strPropName == ResourceStrings2.GetString(-49781611))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49773683));
                    change = MatchExactDetails(change, ResourceStrings2.GetString(-49773683) + detail.strNewVal);
                    change = MatchExactDetails(change, ResourceStrings2.GetString(-49773683) + detail.strOldVal);
                }
                else if (detail.strPropName == ResourceStrings2.GetString(-49781561))
                {
                    // Case-sensitive target matching with its own end marker; see
                    // MatchStatementTargetExact.
                    change = MatchStatementTargetExact(change, detail.strNewVal, detail.strOldVal);
                }
                else if (detail.strPropName.Equals(ResourceStrings2.GetString(-49781534), StringComparison.OrdinalIgnoreCase))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49781534));
                }
            }
        }

        /// <summary>
        /// Matches every event with the same change type, object type and exact path, whatever its
        /// details.
        /// </summary>
        private void ProcessModifiedDetails(SQLChange change)
        {
            MatchByDetails(change);
        }

        /// <summary>
        /// Details, then renames.
        /// </summary>
        private void ProcessModifiedWithRename(SQLChange change)
        {
            MatchByDetails(change);
            MatchRenames(change);
        }

        /// <summary>
        /// Same matchers as ProcessModifiedWithRename, reached from a different object type.
        /// </summary>
        private void ProcessModifiedSchemaWithRename(SQLChange change)
        {
            MatchByDetails(change);
            MatchRenames(change);
        }

        /// <summary>
        /// Per-detail permission statements are looked up first; the MatchByDetails call after the
        /// loop then adds every event on the exact path, so the change gets keys even when no
        /// statement matched.
        /// </summary>
        private void ProcessModifiedSettings(SQLChange change)
        {
            foreach (SQLChangeDetail detail in change.arrDetails)
            {
                detail.strNewVal = PrivaLio.AD_Utils.UnescapeString(detail.strNewVal);
                detail.strOldVal = PrivaLio.AD_Utils.UnescapeString(detail.strOldVal);
                // Two setting names become permission statements built from a fixed prefix and the
                // new value.
                if (detail.strPropName.Equals(ResourceStrings2.GetString(-49768102), StringComparison.OrdinalIgnoreCase))
                {
                    change = MatchPermissionStatement(change, ResourceStrings2.GetString(-49774290) + detail.strNewVal);
                }
                else if (detail.strPropName.Equals(ResourceStrings2.GetString(-49768172), StringComparison.OrdinalIgnoreCase))
                {
                    change = MatchPermissionStatement(change, ResourceStrings2.GetString(-49774301) + detail.strNewVal);
                }
                else if (detail.strPropName.Equals(ResourceStrings2.GetString(-49781534), StringComparison.OrdinalIgnoreCase))
                {
                    change = MatchByDetails(change, ResourceStrings2.GetString(-49781534));
                }
            }
            MatchByDetails(change);
        }

        /// <summary>
        /// Permission changes. objectName is whatever follows a fixed marker, starting nine
        /// characters after the position where the marker begins; if the marker is missing, IndexOf
        /// gives -1 and the name starts at index 8. The property name selects the permission
        /// matcher, and parent modify events are looked for once after the loop.
        /// </summary>
        private void ProcessModifiedPermissions(SQLChange change)
        {
            string objectName = change.strObjectPath.Substring(change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49780008)) + 9);
            foreach (SQLChangeDetail detail in change.arrDetails)
            {
                detail.strNewVal = PrivaLio.AD_Utils.UnescapeString(detail.strNewVal).Trim();
                detail.strOldVal = PrivaLio.AD_Utils.UnescapeString(detail.strOldVal).Trim();
                string permission = detail.strPropName;
                // Property names are compared exactly here; the values were unescaped and trimmed
                // just above.
                if (permission == ResourceStrings2.GetString(-49768064))
                {
                    change = MatchPermissionState(change, objectName, detail.strNewVal);
                }
                else if (permission == ResourceStrings2.GetString(-49768385) || permission == ResourceStrings2.GetString(-49768010))
                {
                    // MatchByPath also runs here, so role-membership changes pick up same-path
                    // events even when the membership search finds none.
                    change = MatchRoleMembership(change, objectName, detail.strNewVal);
                    MatchByPath(change);
                }
                else if (permission == ResourceStrings2.GetString(-49768364) || permission == ResourceStrings2.GetString(-49768376) || permission == ResourceStrings2.GetString(-49767771))
                {
                    // Three property names share the target matcher.
                    change = MatchPermissionTarget(change, objectName, detail.strNewVal);
                }
                else if (permission == ResourceStrings2.GetString(-49768028))
                {
                    // The statement text is objectName followed by the new value, with a fixed
                    // separator before and after the value.
                    change = MatchPermissionStatement(change, objectName + ResourceStrings2.GetString(-49781656) + detail.strNewVal + ResourceStrings2.GetString(-49781656));
                }
                else if (permission == ResourceStrings2.GetString(-49781513))
                {
                    change = MatchPermissionStatement(change, ResourceStrings2.GetString(-49774322) + detail.strNewVal);
                }
                else if (permission == ResourceStrings2.GetString(-49768219))
                {
                    // Column-level permissions; see MatchPermissionColumns.
                    change = MatchPermissionColumns(change, objectName, detail.strNewVal);
                }
            }
            MatchModifiedParent(change, ResourceStrings2.GetString(-49779437));
        }

        /// <summary>
        /// One property name means a contained statement; every other property is matched by its
        /// name and new value through MatchPropertyValue, which ignores paths.
        /// </summary>
        private void ProcessModifiedOptions(SQLChange change)
        {
            foreach (SQLChangeDetail detail in change.arrDetails)
            {
                detail.strNewVal = PrivaLio.AD_Utils.UnescapeString(detail.strNewVal).Trim();
                detail.strOldVal = PrivaLio.AD_Utils.UnescapeString(detail.strOldVal).Trim();
                if (detail.strPropName == ResourceStrings2.GetString(-49781561))
                {
                    // Both values are passed so that either form can name the statement's target.
                    change = MatchContainedStatement(change, detail.strNewVal, detail.strOldVal);
                }
                else
                {
                    change = MatchPropertyValue(change, detail.strPropName, detail.strNewVal);
                }
            }
        }

        private void ProcessModifiedOwnedDetails(SQLChange change)
        {
            MatchByDetails(change);
        }

        private void ProcessModifiedByObjectPath(SQLChange change)
        {
            MatchByPath(change);
        }

        private void ProcessModifiedByContainerPath(SQLChange change)
        {
            MatchByPath(change);
        }

        private void ProcessModifiedByItemPath(SQLChange change)
        {
            MatchByPath(change);
        }

        /// <summary>
        /// Tries four matchers in turn, and each adds its own keys; an event found by several of
        /// them produces keys that collapse according to KeyComparer.
        /// </summary>
        private void ProcessModifiedWithObjectId(SQLChange change)
        {
            MatchByDetails(change);
            MatchByObjectId(change);
            MatchByDetailValues(change);
            MatchByPath(change);
        }

        private void ProcessModifiedPathAndObjectId(SQLChange change)
        {
            MatchByPath(change);
            MatchByObjectId(change);
        }

        private void ProcessModifiedDetailsAndObjectId(SQLChange change)
        {
            MatchByDetails(change);
            MatchByObjectId(change);
            MatchByPath(change);
        }

        /// <summary>
        /// Core matcher. An event applies when its change type and object type equal the change's
        /// and its path equals the change's exactly, with no wildcard handling. An empty text
        /// accepts all such events; otherwise the event's details must contain the trimmed text,
        /// ignoring case. Example: the text ' Foo ' matches details that contain 'foo' anywhere,
        /// because both sides are lowercased. Every matching event is applied, in list order.
        /// </summary>
        private SQLChange MatchByDetails(SQLChange change, string text)
        {
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    if (traceEvent.strObjectType == change.strObjectType && traceEvent.strObjectPath == change.strObjectPath)
                    {
                        if (string.IsNullOrEmpty(text))
                        {
                            change = ApplyEvent(change, traceEvent);
                        }
                        else if (traceEvent.details.ToLower().Contains(text.Trim().ToLower()))
                        {
                            change = ApplyEvent(change, traceEvent);
                        }
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Overload used when any event on the object should count.
        /// </summary>
        private SQLChange MatchByDetails(SQLChange change)
        {
            return MatchByDetails(change, string.Empty);
        }

        /// <summary>
        /// Looks for rename events on the same path, wildcards allowed, whose details mention the
        /// object's name. The name is the text between the last '(' of strObjectGuid and its final
        /// character, lowercased; shortName is what follows the first occurrence of a fixed
        /// separator, or the whole name. Example: for the guid 'x(ab)', of length 5 with '(' at
        /// index 1, the start is 2 and the length is 5 - 1 - 2 = 2, so the name is 'ab'. Errors for
        /// a single event are swallowed.
        /// </summary>
        private void MatchRenames(SQLChange change)
        {
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == Ellavan.SQLA.Library.Common.ChangeType.ctRename)
                {
                    if (PathMatches(traceEvent.strObjectPath, change.strObjectPath))
                    {
                        try
                        {
                            string name = change.strObjectGuid.Substring(change.strObjectGuid.LastIndexOf('(') + 1, change.strObjectGuid.Length - change.strObjectGuid.LastIndexOf('(') - 2).ToLower();
                            string shortName = name.Contains(ResourceStrings2.GetString(-49801193)) ? name.Substring(name.IndexOf(ResourceStrings2.GetString(-49801193)) + 1) : name;
                            if (traceEvent.details.ToLower().Contains(name) || traceEvent.details.ToLower().Contains(shortName))
                            {
                                change = ApplyEvent(change, traceEvent);
                            }
                        }
                        catch
                        { }
                    }
                }
            }
        }

        /// <summary>
        /// Applies modify events of the given parent type whose path matches the change's path; the
        /// change's own type and change type are not compared, so an edit recorded on the parent is
        /// credited to this change.
        /// </summary>
        private void MatchModifiedParent(SQLChange change, string objectType)
        {
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == Ellavan.SQLA.Library.Common.ChangeType.ctModify)
                {
                    if (traceEvent.strObjectType == objectType && PathMatches(traceEvent.strObjectPath, change.strObjectPath))
                    {
                        change = ApplyEvent(change, traceEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Like MatchByDetails, but wildcard paths are allowed and the details must equal the text
        /// exactly, ignoring case.
        /// </summary>
        private SQLChange MatchExactDetails(SQLChange change, string text)
        {
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    if (traceEvent.strObjectType == change.strObjectType && PathMatches(traceEvent.strObjectPath, change.strObjectPath) && traceEvent.details.Equals(text, StringComparison.OrdinalIgnoreCase))
                    {
                        change = ApplyEvent(change, traceEvent);
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Matches events with the same change type and object type whose details mention the
        /// change's ObjectId, ignoring case; a change without ObjectId matches nothing. Events
        /// whose path contains the marker that PathMatches checks must also match the change's
        /// path.
        /// </summary>
        private SQLChange MatchByObjectId(SQLChange change)
        {
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    if (traceEvent.strObjectType == change.strObjectType && !string.IsNullOrEmpty(change.ObjectId) && traceEvent.details.ToLower().Contains(change.ObjectId.ToLower()))
                    {
                        // Event paths without that marker skip the path check entirely and are
                        // accepted on the id alone.
                        if (traceEvent.strObjectPath.Contains(ResourceStrings2.GetString(-49787764)))
                        {
                            if (PathMatches(traceEvent.strObjectPath, change.strObjectPath))
                            {
                                change = ApplyEvent(change, traceEvent);
                            }
                        }
                        else
                        {
                            change = ApplyEvent(change, traceEvent);
                        }
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// For same-type events on a matching path, applies the event once if any detail's new or
        /// old value contains the event's details text; the break stops after the first such
        /// detail.
        /// </summary>
        private void MatchByDetailValues(SQLChange change)
        {
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    if (traceEvent.strObjectType == change.strObjectType && PathMatches(traceEvent.strObjectPath, change.strObjectPath))
                    {
                        foreach (SQLChangeDetail detail in change.arrDetails)
                        {
                            // Containment runs in the opposite direction from most matchers: the
                            // event's details must appear inside the change's values.
                            if (detail.strNewVal.Contains(traceEvent.details) || detail.strOldVal.Contains(traceEvent.details))
                            {
                                ApplyEvent(change, traceEvent);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches on change type, object type and path, allowing wildcard paths through
        /// PathMatches; details are not read.
        /// </summary>
        private void MatchByPath(SQLChange change)
        {
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    if (traceEvent.strObjectType == change.strObjectType && PathMatches(traceEvent.strObjectPath, change.strObjectPath))
                    {
                        change = ApplyEvent(change, traceEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Extracts a target name from events on the exact same path and applies an event when
        /// either value contains it, comparing in upper case. Three statement prefixes are
        /// recognised, and two of them append a fixed suffix to the extracted name. A second pass
        /// runs when the change has no ChangedBy, matching the names of events of a fixed child
        /// type under the change's path against the values. ApplyEvent never sets ChangedBy, so
        /// this test depends only on the value the change arrived with.
        /// </summary>
        private SQLChange MatchStatementTarget(SQLChange change, string newValue, string oldValue)
        {
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    if (traceEvent.strObjectType == change.strObjectType && traceEvent.strObjectPath == change.strObjectPath)
                    {
                        string target = string.Empty;
                        // The details are upper-cased before both the prefix test and the
                        // extraction, so the target is upper case and the value checks below
                        // upper-case the values too.
                        if (traceEvent.details.ToUpper().Trim().StartsWith(ResourceStrings2.GetString(-49774305)))
                        {
                            target = ExtractBetween(traceEvent.details.ToUpper(), ResourceStrings2.GetString(-49774317), ResourceStrings2.GetString(-49774106)) + ResourceStrings2.GetString(-49774088);
                        }
                        else if (traceEvent.details.ToUpper().Trim().StartsWith(ResourceStrings2.GetString(-49774129)))
                        {
                            target = ExtractBetween(traceEvent.details.ToUpper(), ResourceStrings2.GetString(-49774144), ResourceStrings2.GetString(-49774106)) + ResourceStrings2.GetString(-49774124);
                        }
                        else if (traceEvent.details.ToUpper().Trim().StartsWith(ResourceStrings2.GetString(-49774168)))
                        {
                            target = ExtractBetween(traceEvent.details.ToUpper(), ResourceStrings2.GetString(-49774145), ResourceStrings2.GetString(-49774106));
                        }
                        // An event with no recognised prefix, or whose markers are missing, yields
                        // an empty target and is skipped.
                        if (!string.IsNullOrEmpty(target))
                        {
                            if (newValue.ToUpper().Contains(target) || oldValue.ToUpper().Contains(target))
                            {
                                change = ApplyEvent(change, traceEvent);
                            }
                        }
                    }
                }
            }
            if (string.IsNullOrEmpty(change.ChangedBy))
            {
                // parentPath is the change's path plus a fixed suffix, unescaped; an event
                // qualifies when its unescaped path contains it.
                string parentPath = PrivaLio.AD_Utils.UnescapeString(change.strObjectPath + ResourceStrings2.GetString(-49782227));
                for (int index = 0; index < _traceEvents.Count; index++)
                {
                    SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                    if (traceEvent.strObjectType == ResourceStrings2.GetString(-49782214) && PrivaLio.AD_Utils.UnescapeString(traceEvent.strObjectPath).Contains(parentPath))
                    {
                        // Writes the unescaped path back into the shared event, so later matchers
                        // compare against the unescaped form.
                        traceEvent.strObjectPath = PrivaLio.AD_Utils.UnescapeString(traceEvent.strObjectPath);
                        // The name is what follows a fixed marker, starting seven characters after
                        // the position where the marker begins, with RemoveString stripping one
                        // wrapper character at each end.
                        string name = RemoveString(traceEvent.strObjectPath.Substring(traceEvent.strObjectPath.IndexOf(ResourceStrings2.GetString(-49774195)) + 7));

                        if (newValue.Contains(name) || oldValue.Contains(name))
                        {
                            change = ApplyEvent(change, traceEvent);
                        }
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Takes the name between the first and last occurrences of a fixed quote string in the
        /// property name: for a property aQbcQd with quote Q, the name is bc. Events on the exact
        /// path apply when they start with one of two prefixes and contain a marker, the
        /// upper-cased name and the quote. They also apply when they start with a third prefix and
        /// contain the name anywhere.
        /// </summary>
        private SQLChange MatchQuotedName(SQLChange change, string propertyName)
        {
            string quote = ResourceStrings2.GetString(-49801087);
            string name = propertyName.Substring(propertyName.IndexOf(quote) + 1, propertyName.LastIndexOf(quote) - propertyName.IndexOf(quote) - 1);
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    if (traceEvent.strObjectType == change.strObjectType && traceEvent.strObjectPath == change.strObjectPath)
                    {
                        if (traceEvent.details.ToUpper().Trim().StartsWith(ResourceStrings2.GetString(-49774205)) || traceEvent.details.ToUpper().Trim().StartsWith(ResourceStrings2.GetString(-49774192)))
                        {
                            if (traceEvent.details.ToUpper().Trim().Contains(ResourceStrings2.GetString(-49774494) + name.ToUpper() + quote))
                            {
                                change = ApplyEvent(change, traceEvent);
                            }
                        }
                        if (traceEvent.details.ToUpper().Trim().StartsWith(ResourceStrings2.GetString(-49774475)) && traceEvent.details.ToUpper().Trim().Contains(name.ToUpper()))
                        {
                            change = ApplyEvent(change, traceEvent);
                        }
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Alter-statement matching on the exact path. For details starting with one prefix, the
        /// target is the text between that prefix and an end marker, or a second end marker when
        /// the first gives nothing; a fixed string is then removed and the result lowercased. A
        /// direct hit in either value applies the event; otherwise four keyword checks each pair a
        /// word in the values with a word in the target. Details starting with a second prefix are
        /// applied without further checks.
        /// </summary>
        private SQLChange MatchAlterStatement(SQLChange change, string newValue, string oldValue)
        {
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    if (traceEvent.strObjectType == change.strObjectType && traceEvent.strObjectPath == change.strObjectPath)
                    {
                        string target = string.Empty;
                        if (traceEvent.details.Trim().StartsWith(ResourceStrings2.GetString(-49774521)))
                        {
                            target = ExtractBetween(traceEvent.details, ResourceStrings2.GetString(-49774521), ResourceStrings2.GetString(-49774504));
                            if (string.IsNullOrEmpty(target))
                            {
                                target = ExtractBetween(traceEvent.details, ResourceStrings2.GetString(-49774521), ResourceStrings2.GetString(-49774290));
                            }
                            // The removal and lowercasing make the target comparable with the
                            // lowercased values below.
                            target = target.Replace(ResourceStrings2.GetString(-49799238), string.Empty).ToLower();
                            if (newValue.ToLower().Contains(target) || oldValue.ToLower().Contains(target))
                            {
                                change = ApplyEvent(change, traceEvent);
                            }
                            else
                            {
                                // Each fallback pairs a literal in the values, compared
                                // case-sensitively, with a word in the lowercased target.
                                if (newValue.Contains(ResourceStrings2.GetString(-49774548)) || oldValue.Contains(ResourceStrings2.GetString(-49774548)))
                                {
                                    if (target.Contains(ResourceStrings2.GetString(-49774584).ToLower()))
                                    {
                                        change = ApplyEvent(change, traceEvent);
                                        // continue skips the remaining keyword checks, so one
                                        // event is applied at most once here.
                                        continue;
                                    }
                                }
                                if (newValue.Contains(ResourceStrings2.GetString(-49774574)) || oldValue.Contains(ResourceStrings2.GetString(-49774574)))
                                {
                                    if (target.Contains(ResourceStrings2.GetString(-49774349).ToLower()))
                                    {
                                        change = ApplyEvent(change, traceEvent);
                                        continue;
                                    }
                                }
                                if (newValue.Contains(ResourceStrings2.GetString(-49774398)) || oldValue.Contains(ResourceStrings2.GetString(-49774398)))
                                {
                                    if (target.Contains(ResourceStrings2.GetString(-49774417).ToLower()))
                                    {
                                        change = ApplyEvent(change, traceEvent);
                                        continue;
                                    }
                                }
                                if ((newValue.Contains(ResourceStrings2.GetString(-49774416)) || oldValue.Contains(ResourceStrings2.GetString(-49774416))) && target.Contains(ResourceStrings2.GetString(-49774445).ToLower()))
                                {
                                    change = ApplyEvent(change, traceEvent);
                                }
                            }
                        }
                        else if (traceEvent.details.Trim().StartsWith(ResourceStrings2.GetString(-49772677)))
                        {
                            // Details starting with this other prefix are applied on object type
                            // and exact path alone.
                            change = ApplyEvent(change, traceEvent);
                        }
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Grant matching on the exact path, for details that start with a fixed prefix. With both
        /// values set, the details must hold one keyword and the new value. With only the old
        /// value, they must hold another keyword and be contained in a fixed prefix plus the old
        /// value. With only the new value, they must hold a third keyword and the value, and with
        /// neither set nothing matches.
        /// </summary>
        private SQLChange MatchGrantStatement(SQLChange change, string newValue, string oldValue)
        {
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    if (traceEvent.strObjectType == change.strObjectType && traceEvent.strObjectPath == change.strObjectPath)
                    {
                        bool matched = false;
                        if (traceEvent.details.Trim().StartsWith(ResourceStrings2.GetString(-49767542)))
                        {
                            if (oldValue.Length > 0 && newValue.Length > 0)
                            {
                                string value = PrivaLio.AD_Utils.UnescapeString(newValue).Trim();
                                matched = traceEvent.details.Contains(ResourceStrings2.GetString(-49772726)) && traceEvent.details.Contains(value);
                            }
                            else if (oldValue.Length > 0)
                            {
                                string value = PrivaLio.AD_Utils.UnescapeString(oldValue).Trim();
                                string statement = ResourceStrings2.GetString(-49770735) + value;
                                // Reverse containment: the event's details must appear inside the
                                // prefix + old value text.
                                matched = traceEvent.details.Contains(ResourceStrings2.GetString(-49772763)) && statement.Contains(traceEvent.details);
                            }
                            else if (newValue.Length > 0)
                            {
                                string value = PrivaLio.AD_Utils.UnescapeString(newValue).Trim();
                                matched = traceEvent.details.Contains(ResourceStrings2.GetString(-49772793)) && traceEvent.details.Contains(value);
                            }
                            if (matched)
                            {
                                change = ApplyEvent(change, traceEvent);
                            }
                        }
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Grant matching against events of a fixed grant type rather than the change's own object
        /// type, and without any path check, so a grant on any object with matching text counts.
        /// The old value is used when present, and the new value only when the old one is empty.
        /// </summary>
        private SQLChange MatchTypedGrant(SQLChange change, string newValue, string oldValue)
        {
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    // The event's type is compared with a fixed grant type, not with the change's
                    // object type.
                    if (traceEvent.strObjectType == ResourceStrings2.GetString(-49772043))
                    {
                        bool matched = false;
                        if (traceEvent.details.Trim().StartsWith(ResourceStrings2.GetString(-49767542)))
                        {
                            if (oldValue.Length > 0)
                            {
                                string value = PrivaLio.AD_Utils.UnescapeString(oldValue).Trim();
                                string statement = ResourceStrings2.GetString(-49770735) + value;
                                matched = traceEvent.details.Contains(ResourceStrings2.GetString(-49772763)) && statement.Contains(traceEvent.details.Trim());
                            }
                            else if (newValue.Length > 0)
                            {
                                string value = PrivaLio.AD_Utils.UnescapeString(newValue).Trim();
                                matched = traceEvent.details.Contains(ResourceStrings2.GetString(-49772793)) && traceEvent.details.Contains(value);
                            }
                            else
                            {
                                string value = PrivaLio.AD_Utils.UnescapeString(newValue).Trim();
                                matched = traceEvent.details.Contains(ResourceStrings2.GetString(-49772726)) && traceEvent.details.Contains(value);
                            }
                            if (matched)
                            {
                                change = ApplyEvent(change, traceEvent);
                            }
                        }
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Splits the old value, or the new value when the old one is empty, on ';' and applies
        /// same-path events that start with a fixed prefix and whose details contain any trimmed
        /// item. An empty list splits into one empty item, which every details string contains. If
        /// no event matched, every non-modify event of a fixed type is applied, whatever its path.
        /// </summary>
        private SQLChange MatchListStatement(SQLChange change, string newValue, string oldValue)
        {
            bool found = false;
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    if (traceEvent.strObjectType == change.strObjectType && traceEvent.strObjectPath == change.strObjectPath)
                    {
                        bool matched = false;
                        if (traceEvent.details.Trim().StartsWith(ResourceStrings2.GetString(-49767828)))
                        {
                            string list = string.Empty;
                            if (oldValue.Length > 0)
                            {
                                list = PrivaLio.AD_Utils.UnescapeString(oldValue).Trim();
                            }
                            else if (newValue.Length > 0)
                            {
                                list = PrivaLio.AD_Utils.UnescapeString(newValue).Trim();
                            }
                            string[] items = list.Split(';');
                            for (int itemIndex = 0; itemIndex < items.Length; itemIndex++)
                            {
                                if (traceEvent.details.Contains(items[itemIndex].Trim()))
                                {
                                    matched = true;
                                    break;
                                }
                            }
                            if (matched)
                            {
                                change = ApplyEvent(change, traceEvent);
                                found = true;
                            }
                        }
                    }
                }
            }
            if (!found)
            {
                for (int index = 0; index < _traceEvents.Count; index++)
                {
                    SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                    // This fallback ignores both path and details.
                    if (traceEvent.ctChangeType != Ellavan.SQLA.Library.Common.ChangeType.ctModify && traceEvent.strObjectType == ResourceStrings2.GetString(-49780789))
                    {
                        change = ApplyEvent(change, traceEvent);
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Tries the old value first and the new value only when the old one did not match, for
        /// events on the exact path whose details start with a fixed prefix.
        /// </summary>
        private SQLChange MatchStatementValues(SQLChange change, string newValue, string oldValue)
        {
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    if (traceEvent.strObjectType == change.strObjectType && traceEvent.strObjectPath == change.strObjectPath)
                    {
                        bool matched = false;
                        if (traceEvent.details.Trim().StartsWith(ResourceStrings2.GetString(-49767828)))
                        {
                            if (oldValue.Length > 0)
                            {
                                string value = PrivaLio.AD_Utils.UnescapeString(oldValue).Trim();
                                matched = traceEvent.details.Contains(value);
                            }
                            if (!matched && newValue.Length > 0)
                            {
                                string value = PrivaLio.AD_Utils.UnescapeString(newValue).Trim();
                                matched = traceEvent.details.Contains(value);
                            }
                            if (matched)
                            {
                                change = ApplyEvent(change, traceEvent);
                            }
                        }
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Case-sensitive variant of MatchStatementTarget with a different end marker and no second
        /// pass.
        /// </summary>
        private SQLChange MatchStatementTargetExact(SQLChange change, string newValue, string oldValue)
        {
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    if (traceEvent.strObjectType == change.strObjectType && traceEvent.strObjectPath == change.strObjectPath)
                    {
                        string target = string.Empty;
                        if (traceEvent.details.Trim().StartsWith(ResourceStrings2.GetString(-49774305)))
                        {
                            target = ExtractBetween(traceEvent.details, ResourceStrings2.GetString(-49774317), ResourceStrings2.GetString(-49772571)) + ResourceStrings2.GetString(-49774088);
                        }
                        else if (traceEvent.details.Trim().StartsWith(ResourceStrings2.GetString(-49774129)))
                        {
                            target = ExtractBetween(traceEvent.details, ResourceStrings2.GetString(-49774144), ResourceStrings2.GetString(-49772571)) + ResourceStrings2.GetString(-49774124);
                        }
                        else if (traceEvent.details.Trim().StartsWith(ResourceStrings2.GetString(-49774168)))
                        {
                            target = ExtractBetween(traceEvent.details, ResourceStrings2.GetString(-49774145), ResourceStrings2.GetString(-49772571));
                        }
                        if (!string.IsNullOrEmpty(target))
                        {
                            // Compared case-sensitively, unlike MatchStatementTarget.
                            if (newValue.Contains(target) || oldValue.Contains(target))
                            {
                                change = ApplyEvent(change, traceEvent);
                            }
                        }
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Member-statement matching against events of a fixed type, with no path check, whose
        /// details start with a prefix and contain a marker plus any item of the old value. If none
        /// matched, member paths are built from the change's path and compared exactly with
        /// non-modify events of another type.
        /// </summary>
        private SQLChange MatchMemberStatement(SQLChange change, string newValue, string oldValue)
        {
            bool found = false;
            string marker = ResourceStrings2.GetString(-49772545);
            // Split on every character of a fixed string, so each of its characters acts as a
            // separator.
            string[] newItems = newValue.Split(ResourceStrings2.GetString(-49799228).ToCharArray());
            string[] oldItems = oldValue.Split(ResourceStrings2.GetString(-49799228).ToCharArray());
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    if (traceEvent.strObjectType == ResourceStrings2.GetString(-49772043))
                    {
                        bool matched = false;
                        if (traceEvent.details.Trim().StartsWith(ResourceStrings2.GetString(-49767794)))
                        {
                            if (oldItems.Length != 0)
                            {
                                matched = traceEvent.details.Contains(marker) && ContainsAny(oldItems, traceEvent.details);
                            }
                            else if (newItems.Length != 0)
                            {
                                matched = traceEvent.details.Contains(marker) && ContainsAny(newItems, traceEvent.details);
                            }
                            if (matched)
                            {
                                change = ApplyEvent(change, traceEvent);
                                found = true;
                            }
                        }
                    }
                }
            }
            if (!found)
            {
                string[] members;
                try
                {
                    // A change path without the fixed marker makes Substring fail, and the catch
                    // returns the change with no fallback matches.
                    string prefix = change.strObjectPath.Substring(0, change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49774195)));
                    if (!string.IsNullOrEmpty(newValue))
                    {
                        members = newValue.Split(ResourceStrings2.GetString(-49799228).ToCharArray());
                    }
                    else
                    {
                        members = oldValue.Split(ResourceStrings2.GetString(-49799228).ToCharArray());
                    }
                    for (int memberIndex = 0; memberIndex < members.Length; memberIndex++)
                    {
                        // Each member path is the prefix, a fixed joiner and the trimmed member
                        // with two wrapper characters removed; event paths get the same removal
                        // before the comparison.
                        members[memberIndex] = prefix + ResourceStrings2.GetString(-49772598) + members[memberIndex].Trim().Replace(ResourceStrings2.GetString(-49797470), string.Empty).Replace(ResourceStrings2.GetString(-49802220), string.Empty);
                    }
                }
                catch (Exception)
                {
                    return change;
                }
                for (int memberIndex = 0; memberIndex < members.Length; memberIndex++)
                {
                    for (int index = 0; index < _traceEvents.Count; index++)
                    {
                        SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                        if (traceEvent.ctChangeType != Ellavan.SQLA.Library.Common.ChangeType.ctModify && traceEvent.strObjectType == ResourceStrings2.GetString(-49779127) && traceEvent.strObjectPath.Replace(ResourceStrings2.GetString(-49797470), string.Empty).Replace(ResourceStrings2.GetString(-49802220), string.Empty) == members[memberIndex])
                        {
                            change = ApplyEvent(change, traceEvent);
                        }
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Attributes an added membership by comparing the add events on the parent object.
        /// parentPath is the change's path before a fixed marker, and memberName is what follows,
        /// starting nine characters after the marker begins. For each event, SplitBetween lists its
        /// members, and the first event's outcome, member present or absent, is remembered along
        /// with its who, when and workstation. Every later event whose outcome differs from the
        /// first is applied and clears the remembered values; if none differs, the first event is
        /// applied at the end.
        /// </summary>
        private SQLChange MatchAddedMembership(SQLChange change)
        {
            string objectType = ResourceStrings2.GetString(-49782063);
            string parentPath = string.Empty;
            string memberName = string.Empty;
            string selected = null;
            string who = string.Empty;
            string whenText = string.Empty;
            string workstation = string.Empty;
            try
            {
                // A path without the marker makes Substring fail, and the change is returned
                // unmatched.
                parentPath = change.strObjectPath.Substring(0, change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49780008)));
                memberName = change.strObjectPath.Substring(parentPath.Length + 9);
            }
            catch (Exception)
            {
                return change;
            }
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                // Only add events of a fixed parent type on exactly parentPath are compared.
                if (traceEvent.ctChangeType == Ellavan.SQLA.Library.Common.ChangeType.ctAdd && traceEvent.strObjectType == objectType && traceEvent.strObjectPath == parentPath)
                {
                    // differs is reset for each event, so each event is judged only against the
                    // first event's outcome, not against the one before it. Example: outcomes
                    // present, present, absent, present apply only the third event.
                    bool differs = false;
                    // Members are the items between two fixed markers, split at a separator.
                    List<string> members = SplitBetween(traceEvent.details, ResourceStrings2.GetString(-49772582), ResourceStrings2.GetString(-49772629), ResourceStrings2.GetString(-49771495));
                    if (members.Contains(memberName))
                    {
                        // The first qualifying event sets the reference outcome and is held back
                        // as a candidate.
                        if (selected == null)
                        {
                            selected = memberName;
                            who = traceEvent.who;
                            whenText = traceEvent.@when;
                            workstation = traceEvent.workstation;
                        }
                        if (!differs && selected != memberName)
                        {
                            differs = true;
                        }
                    }
                    else
                    {
                        if (selected == null)
                        {
                            selected = string.Empty;
                            who = traceEvent.who;
                            whenText = traceEvent.@when;
                            workstation = traceEvent.workstation;
                        }
                        if (!differs && selected != string.Empty)
                        {
                            differs = true;
                        }
                    }
                    // An event that differs from the reference is credited at once, and the
                    // held-back candidate is dropped.
                    if (differs)
                    {
                        change = ApplyEvent(change, traceEvent);
                        who = string.Empty;
                        whenText = string.Empty;
                        workstation = string.Empty;
                    }
                }
            }
            // Runs only when no event differed, because applying one clears these values, and all
            // three values must be non-empty. This overload does not set ApplicationName, so the
            // change keeps the one it has.
            if (!string.IsNullOrEmpty(who) && !string.IsNullOrEmpty(whenText) && !string.IsNullOrEmpty(workstation))
            {
                change = ApplyEvent(change, who, whenText, workstation);
            }
            return change;
        }

        /// <summary>
        /// Same first-outcome scheme as MatchAddedMembership, over modify events of a fixed parent
        /// type. Membership is read from the tail of the details that starts at a fixed marker: the
        /// member counts as present when the tail contains its name after either of two fixed
        /// separators.
        /// </summary>
        private SQLChange MatchModifiedMembership(SQLChange change)
        {
            string objectType = ResourceStrings2.GetString(-49782037);
            string parentPath = string.Empty;
            string memberName = string.Empty;
            string selected = null;
            string who = string.Empty;
            string whenText = string.Empty;
            string workstation = string.Empty;
            try
            {
                parentPath = change.strObjectPath.Substring(0, change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49780008)));
                memberName = change.strObjectPath.Substring(parentPath.Length + 9);
            }
            catch (Exception)
            {
                return change;
            }
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == Ellavan.SQLA.Library.Common.ChangeType.ctModify && traceEvent.strObjectType == objectType && traceEvent.strObjectPath == parentPath)
                {
                    bool differs = false;
                    string tail = string.Empty;
                    try
                    {
                        if (traceEvent.details.Contains(ResourceStrings2.GetString(-49772610)))
                        {
                            tail = traceEvent.details.Substring(traceEvent.details.IndexOf(ResourceStrings2.GetString(-49772610)));
                        }
                    }
                    catch
                    {
                    }
                    // With the marker absent the tail stays empty, so the event counts as not
                    // containing the member.
                    if (tail.Contains(ResourceStrings2.GetString(-49781656) + memberName) || tail.Contains(ResourceStrings2.GetString(-49801193) + memberName))
                    {
                        if (selected == null)
                        {
                            selected = memberName;
                            who = traceEvent.who;
                            whenText = traceEvent.@when;
                            workstation = traceEvent.workstation;
                        }
                        if (!differs && selected != memberName)
                        {
                            differs = true;
                        }
                    }
                    else
                    {
                        if (selected == null)
                        {
                            selected = string.Empty;
                            who = traceEvent.who;
                            whenText = traceEvent.@when;
                            workstation = traceEvent.workstation;
                        }
                        if (!differs && selected != string.Empty)
                        {
                            differs = true;
                        }
                    }
                    if (differs)
                    {
                        change = ApplyEvent(change, traceEvent);
                        who = string.Empty;
                        whenText = string.Empty;
                        workstation = string.Empty;
                    }
                }
            }
            if (!string.IsNullOrEmpty(who) && !string.IsNullOrEmpty(whenText) && !string.IsNullOrEmpty(workstation))
            {
                change = ApplyEvent(change, who, whenText, workstation);
            }
            return change;
        }

        /// <summary>
        /// Permission statements on the database path. databasePath is the change's path before one
        /// marker, and objectName the text after it, from eight characters past where that marker
        /// begins up to a second marker or the end. ResolveObjectName may replace the name, and add
        /// events of a fixed type at databasePath + marker + name go through the first-outcome
        /// scheme. The test is whether the event's details, with two wrapper characters removed and
        /// lowercased, contain the text.
        /// </summary>
        private SQLChange MatchPermissionStatement(SQLChange change, string text)
        {
            string resolvedName = string.Empty;
            string objectName = string.Empty;
            string selected = null;
            string targetPath = string.Empty;
            string who = string.Empty;
            string whenText = string.Empty;
            string workstation = string.Empty;
            try
            {
                // Substring fails when the first marker is absent, and the catch ends the match
                // early.
                string databasePath = change.strObjectPath.Substring(0, change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)));
                if (change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49780008)) != -1)
                {
                    objectName = change.strObjectPath.Substring(change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)) + 8, change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49780008)) - change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)) - 8);
                }
                else
                {
                    objectName = change.strObjectPath.Substring(change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)) + 8);
                }
                resolvedName = ResolveObjectName(objectName, databasePath);
                // Falls back to the raw objectName when no event resolves it.
                targetPath = string.IsNullOrEmpty(resolvedName) ? databasePath + ResourceStrings2.GetString(-49779976) + objectName : databasePath + ResourceStrings2.GetString(-49779976) + resolvedName;
            }
            catch (Exception)
            {
                return change;
            }
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == Ellavan.SQLA.Library.Common.ChangeType.ctAdd && traceEvent.strObjectType == ResourceStrings2.GetString(-49779437) && traceEvent.strObjectPath == targetPath)
                {
                    bool differs = false;
                    // The text is lowercased too, so this comparison ignores case.
                    if (traceEvent.details.Replace(ResourceStrings2.GetString(-49797470), string.Empty).Replace(ResourceStrings2.GetString(-49802220), string.Empty).ToLower().Contains(text.ToLower()))
                    {
                        if (selected == null)
                        {
                            selected = text;
                            who = traceEvent.who;
                            whenText = traceEvent.@when;
                            workstation = traceEvent.workstation;
                        }
                        if (!differs && selected != text)
                        {
                            differs = true;
                        }
                    }
                    else
                    {
                        if (selected == null)
                        {
                            selected = string.Empty;
                            who = traceEvent.who;
                            whenText = traceEvent.@when;
                            workstation = traceEvent.workstation;
                        }
                        if (!differs && selected != string.Empty)
                        {
                            differs = true;
                        }
                    }
                    if (differs)
                    {
                        change = ApplyEvent(change, traceEvent);
                        who = string.Empty;
                        whenText = string.Empty;
                        workstation = string.Empty;
                    }
                }
            }
            if (!string.IsNullOrEmpty(who) && !string.IsNullOrEmpty(whenText) && !string.IsNullOrEmpty(workstation))
            {
                change = ApplyEvent(change, who, whenText, workstation);
            }
            return change;
        }

        /// <summary>
        /// Role membership: targetPath is rebuilt from the database path, the object name and the
        /// closing marker. For one fixed state, the first add event at targetPath whose details,
        /// between two fixed markers, mention the name is applied and the scan stops. For another
        /// state every remove event there is applied. For any other state, add events need two
        /// labelled values in their details, while every non-add event at targetPath is applied.
        /// </summary>
        private SQLChange MatchRoleMembership(SQLChange change, string name, string state)
        {
            string targetPath = string.Empty;
            try
            {
                string databasePath = change.strObjectPath.Substring(0, change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)));
                string objectName = change.strObjectPath.Substring(change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)) + 8, change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49780008)) - change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)) - 8);
                targetPath = databasePath + ResourceStrings2.GetString(-49779976) + objectName + ResourceStrings2.GetString(-49780008);
            }
            catch (Exception)
            {
                return change;
            }
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                // state arrives unescaped and trimmed from ProcessModifiedPermissions.
                if (state == ResourceStrings2.GetString(-49803522))
                {
                    if (traceEvent.ctChangeType == Ellavan.SQLA.Library.Common.ChangeType.ctAdd && traceEvent.strObjectType == ResourceStrings2.GetString(-49780527) && traceEvent.strObjectPath == targetPath && ExtractBetween(traceEvent.details, ResourceStrings2.GetString(-49782314), ResourceStrings2.GetString(-49782354)).ToLower().Contains(name.ToLower()))
                    {
                        change = ApplyEvent(change, traceEvent);
                        // Only the first qualifying add event counts for this state.
                        break;
                    }
                }
                else if (state == ResourceStrings2.GetString(-49780264))
                {
                    if (traceEvent.ctChangeType == Ellavan.SQLA.Library.Common.ChangeType.ctRemove && traceEvent.strObjectType == ResourceStrings2.GetString(-49780527) && traceEvent.strObjectPath == targetPath)
                    {
                        change = ApplyEvent(change, traceEvent);
                    }
                }
                else if (traceEvent.strObjectType == ResourceStrings2.GetString(-49780527) && traceEvent.strObjectPath == targetPath)
                {
                    if (traceEvent.ctChangeType == Ellavan.SQLA.Library.Common.ChangeType.ctAdd)
                    {
                        if (traceEvent.details.Contains(ResourceStrings2.GetString(-49772660) + state) && traceEvent.details.Contains(ResourceStrings2.GetString(-49772643) + name))
                        {
                            change = ApplyEvent(change, traceEvent);
                        }
                    }
                    else
                    {
                        // Any non-add event for this object is applied without looking at its
                        // details.
                        change = ApplyEvent(change, traceEvent);
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Permission state matching uses the resolved name even when ResolveObjectName returns
        /// empty, unlike MatchPermissionStatement, and the keyword depends on the state. For each
        /// add event at targetPath, the details between the first opening and last closing markers
        /// are split into items, and each item drops its first three characters. Items starting
        /// with the name and a separator are judged by whether they contain the keyword, using the
        /// first-outcome scheme.
        /// </summary>
        private SQLChange MatchPermissionState(SQLChange change, string name, string state)
        {
            string selected = null;
            string targetPath = string.Empty;
            string who = string.Empty;
            string whenText = string.Empty;
            string workstation = string.Empty;
            try
            {
                string databasePath = change.strObjectPath.Substring(0, change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)));
                string objectName;
                if (change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49780008)) != -1)
                {
                    objectName = change.strObjectPath.Substring(change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)) + 8, change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49780008)) - change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)) - 8);
                }
                else
                {
                    objectName = change.strObjectPath.Substring(change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)) + 8);
                }
                string resolvedName = ResolveObjectName(objectName, databasePath);
                targetPath = databasePath + ResourceStrings2.GetString(-49779976) + resolvedName;
            }
            catch (Exception)
            {
                return change;
            }
            // Default keyword, replaced by another for one state value.
            string keyword = ResourceStrings2.GetString(-49772650);
            if (state == ResourceStrings2.GetString(-49780264))
            {
                keyword = ResourceStrings2.GetString(-49772949);
            }
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == Ellavan.SQLA.Library.Common.ChangeType.ctAdd && traceEvent.strObjectType == ResourceStrings2.GetString(-49779437) && traceEvent.strObjectPath == targetPath)
                {
                    bool differs = false;
                    // The window runs from the first opening marker to just before the last
                    // closing marker; two wrapper characters are removed and the rest is split on
                    // each character of a separator string.
                    string[] items = traceEvent.details.Substring(traceEvent.details.IndexOf(ResourceStrings2.GetString(-49782314)), traceEvent.details.LastIndexOf(ResourceStrings2.GetString(-49782354)) - traceEvent.details.IndexOf(ResourceStrings2.GetString(-49782314))).Replace(ResourceStrings2.GetString(-49797470), string.Empty).Replace(ResourceStrings2.GetString(-49802220), string.Empty).Split(ResourceStrings2.GetString(-49771495).ToCharArray());
                    for (int itemIndex = 0; itemIndex < items.Length; itemIndex++)
                    {
                        items[itemIndex] = items[itemIndex].Remove(0, 3);
                        // Only items for this name, that is, items starting with the name followed
                        // by a separator, take part.
                        if (items[itemIndex].StartsWith(name + ResourceStrings2.GetString(-49781656)))
                        {
                            if (items[itemIndex].Contains(keyword))
                            {
                                if (selected == null)
                                {
                                    selected = keyword;
                                    who = traceEvent.who;
                                    whenText = traceEvent.@when;
                                    workstation = traceEvent.workstation;
                                }
                                if (!differs && selected != keyword)
                                {
                                    differs = true;
                                }
                            }
                            else
                            {
                                if (selected == null)
                                {
                                    selected = string.Empty;
                                    who = traceEvent.who;
                                    whenText = traceEvent.@when;
                                    workstation = traceEvent.workstation;
                                }
                                if (!differs && selected != string.Empty)
                                {
                                    differs = true;
                                }
                            }
                            if (differs)
                            {
                                change = ApplyEvent(change, traceEvent);
                                who = string.Empty;
                                whenText = string.Empty;
                                workstation = string.Empty;
                            }
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(who) && !string.IsNullOrEmpty(whenText) && !string.IsNullOrEmpty(workstation))
            {
                change = ApplyEvent(change, who, whenText, workstation);
            }
            return change;
        }

        /// <summary>
        /// For add events at targetPath, the target is the text from ten characters past a keyword,
        /// found in the upper-cased details, up to an end marker. The first event's target, or its
        /// lack of the keyword, is the reference for the first-outcome scheme.
        /// </summary>
        private SQLChange MatchPermissionTarget(SQLChange change, string name, string state)
        {
            string selected = null;
            string targetPath = string.Empty;
            string who = string.Empty;
            string whenText = string.Empty;
            string workstation = string.Empty;
            try
            {
                string databasePath = change.strObjectPath.Substring(0, change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)));
                string objectName = change.strObjectPath.Substring(change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)) + 8, change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49780008)) - change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)) - 8);
                string resolvedName = ResolveObjectName(objectName, databasePath);
                targetPath = databasePath + ResourceStrings2.GetString(-49779976) + resolvedName;
            }
            catch (Exception)
            {
                return change;
            }
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == Ellavan.SQLA.Library.Common.ChangeType.ctAdd && traceEvent.strObjectType == ResourceStrings2.GetString(-49779437) && traceEvent.strObjectPath == targetPath)
                {
                    bool differs = false;
                    if (traceEvent.details.Contains(ResourceStrings2.GetString(-49772935)))
                    {
                        string target = traceEvent.details.Substring(traceEvent.details.ToUpper().IndexOf(ResourceStrings2.GetString(-49772935)) + 10, traceEvent.details.IndexOf(ResourceStrings2.GetString(-49772984)) - traceEvent.details.ToUpper().IndexOf(ResourceStrings2.GetString(-49772935)) - 10);
                        if (selected == null)
                        {
                            selected = target;
                            who = traceEvent.who;
                            whenText = traceEvent.@when;
                            workstation = traceEvent.workstation;
                        }
                        if (!differs && selected != target)
                        {
                            differs = true;
                        }
                    }
                    else
                    {
                        if (selected == null)
                        {
                            selected = string.Empty;
                            who = traceEvent.who;
                            whenText = traceEvent.@when;
                            workstation = traceEvent.workstation;
                        }
                        if (!differs && selected != string.Empty)
                        {
                            differs = true;
                        }
                    }
                    if (differs)
                    {
                        change = ApplyEvent(change, traceEvent);
                        who = string.Empty;
                        whenText = string.Empty;
                        workstation = string.Empty;
                    }
                }
            }
            if (!string.IsNullOrEmpty(who) && !string.IsNullOrEmpty(whenText) && !string.IsNullOrEmpty(workstation))
            {
                change = ApplyEvent(change, who, whenText, workstation);
            }
            return change;
        }

        /// <summary>
        /// Column-level permissions, handled like MatchPermissionState. For items starting with the
        /// name, the compared value is the column text taken between the item's last opening and
        /// closing markers, and an item without those markers counts as empty.
        /// </summary>
        private SQLChange MatchPermissionColumns(SQLChange change, string name, string state)
        {
            string selected = null;
            string targetPath = string.Empty;
            string who = string.Empty;
            string whenText = string.Empty;
            string workstation = string.Empty;
            try
            {
                string databasePath = change.strObjectPath.Substring(0, change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)));
                string objectName;
                if (change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49780008)) != -1)
                {
                    objectName = change.strObjectPath.Substring(change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)) + 8, change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49780008)) - change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)) - 8);
                }
                else
                {
                    objectName = change.strObjectPath.Substring(change.strObjectPath.IndexOf(ResourceStrings2.GetString(-49779976)) + 8);
                }
                string resolvedName = ResolveObjectName(objectName, databasePath);
                targetPath = databasePath + ResourceStrings2.GetString(-49779976) + resolvedName;
            }
            catch (Exception)
            {
                return change;
            }
            // columns carries over between events and items and is reassigned for each item that
            // has the markers.
            string columns = string.Empty;
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == Ellavan.SQLA.Library.Common.ChangeType.ctAdd && traceEvent.strObjectType == ResourceStrings2.GetString(-49779437) && traceEvent.strObjectPath == targetPath)
                {
                    bool differs = false;
                    string[] items = traceEvent.details.Substring(traceEvent.details.IndexOf(ResourceStrings2.GetString(-49782314)), traceEvent.details.LastIndexOf(ResourceStrings2.GetString(-49782354)) - traceEvent.details.IndexOf(ResourceStrings2.GetString(-49782314))).Replace(ResourceStrings2.GetString(-49797470), string.Empty).Replace(ResourceStrings2.GetString(-49802220), string.Empty).Split(ResourceStrings2.GetString(-49771495).ToCharArray());
                    for (int itemIndex = 0; itemIndex < items.Length; itemIndex++)
                    {
                        items[itemIndex] = items[itemIndex].Remove(0, 3);
                        if (items[itemIndex].StartsWith(name + ResourceStrings2.GetString(-49781656)))
                        {
                            if (items[itemIndex].LastIndexOf(ResourceStrings2.GetString(-49782314)) > -1 && items[itemIndex].LastIndexOf(ResourceStrings2.GetString(-49782354)) > -1)
                            {
                                columns = items[itemIndex].Substring(items[itemIndex].LastIndexOf(ResourceStrings2.GetString(-49782314)), items[itemIndex].LastIndexOf(ResourceStrings2.GetString(-49782354)) - items[itemIndex].LastIndexOf(ResourceStrings2.GetString(-49782314)) - 1);
                                if (selected == null)
                                {
                                    selected = columns;
                                    who = traceEvent.who;
                                    whenText = traceEvent.@when;
                                    workstation = traceEvent.workstation;
                                }
                                if (!differs && selected != columns)
                                {
                                    differs = true;
                                }
                            }
                            else
                            {
                                if (selected == null)
                                {
                                    selected = string.Empty;
                                    who = traceEvent.who;
                                    whenText = traceEvent.@when;
                                    workstation = traceEvent.workstation;
                                }
                                if (!differs && selected != string.Empty)
                                {
                                    differs = true;
                                }
                            }
                            if (differs)
                            {
                                change = ApplyEvent(change, traceEvent);
                                who = string.Empty;
                                whenText = string.Empty;
                                workstation = string.Empty;
                            }
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(who) && !string.IsNullOrEmpty(whenText) && !string.IsNullOrEmpty(workstation))
            {
                change = ApplyEvent(change, who, whenText, workstation);
            }
            return change;
        }

        /// <summary>
        /// Like MatchStatementTarget, except that the event's path only has to be contained in the
        /// change's path, so events recorded on a parent path also count; the comparisons are
        /// case-sensitive. Without any match, all non-modify events of a fixed type are applied.
        /// </summary>
        private SQLChange MatchContainedStatement(SQLChange change, string newValue, string oldValue)
        {
            bool found = false;
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    // Containment, not equality: an event on a parent path also qualifies.
                    if (traceEvent.strObjectType == change.strObjectType && change.strObjectPath.Contains(traceEvent.strObjectPath))
                    {
                        string target = string.Empty;
                        if (traceEvent.details.Trim().StartsWith(ResourceStrings2.GetString(-49774305)))
                        {
                            target = ExtractBetween(traceEvent.details, ResourceStrings2.GetString(-49774317), ResourceStrings2.GetString(-49774106)) + ResourceStrings2.GetString(-49774088);
                        }
                        else if (traceEvent.details.Trim().StartsWith(ResourceStrings2.GetString(-49774129)))
                        {
                            target = ExtractBetween(traceEvent.details, ResourceStrings2.GetString(-49774144), ResourceStrings2.GetString(-49774106)) + ResourceStrings2.GetString(-49774124);
                        }
                        else if (traceEvent.details.Trim().StartsWith(ResourceStrings2.GetString(-49774168)))
                        {
                            target = ExtractBetween(traceEvent.details, ResourceStrings2.GetString(-49774145), ResourceStrings2.GetString(-49774106));
                        }
                        if (!string.IsNullOrEmpty(target))
                        {
                            if (newValue.Contains(target) || oldValue.Contains(target))
                            {
                                change = ApplyEvent(change, traceEvent);
                                found = true;
                            }
                        }
                    }
                }
            }
            if (!found)
            {
                for (int index = 0; index < _traceEvents.Count; index++)
                {
                    SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                    if (traceEvent.ctChangeType != Ellavan.SQLA.Library.Common.ChangeType.ctModify && traceEvent.strObjectType == ResourceStrings2.GetString(-49780789))
                    {
                        change = ApplyEvent(change, traceEvent);
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Options matching: the key is the property name with two fixed strings removed, trimmed
        /// and lowercased. Events with the same change type and object type apply on any path when
        /// their lowercased details contain both the key and the value as given.
        /// </summary>
        private SQLChange MatchPropertyValue(SQLChange change, string propertyName, string value)
        {
            string key = propertyName.Replace(ResourceStrings2.GetString(-49781596), string.Empty).Replace(ResourceStrings2.GetString(-49781617), string.Empty).Trim().ToLower();
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == change.ctChangeType)
                {
                    if (traceEvent.strObjectType == change.strObjectType && traceEvent.details.ToLower().Contains(key) && traceEvent.details.ToLower().Contains(value))
                    {
                        change = ApplyEvent(change, traceEvent);
                    }
                }
            }
            return change;
        }

        /// <summary>
        /// Returns the characters after the first occurrence of start and before the first
        /// occurrence of end in the trimmed text, stopping early at a separator character and
        /// dropping three wrapper characters. An empty end means the end of the text. The result is
        /// empty when either marker is missing or end comes before start, and exceptions are
        /// swallowed. Example: for the text xSabcE with start S and end E, the result is abc.
        /// </summary>
        private string ExtractBetween(string text, string start, string end)
        {
            string result = string.Empty;
            text = text.Trim();
            try
            {
                int startIndex = text.IndexOf(start);
                int endIndex = text.Length;
                if (!string.IsNullOrEmpty(end))
                {
                    endIndex = text.IndexOf(end);
                }
                if (startIndex == -1 || endIndex == -1)
                {
                    return result;
                }
                startIndex += start.Length;

                for (int index = startIndex; index < endIndex; index++)
                {
                    string character = text[index].ToString();
                    // A separator character ends the extraction early, even before end is reached.
                    if (character == ResourceStrings2.GetString(-49771495))
                    {
                        break;
                    }
                    // The three wrapper characters are dropped wherever they appear.
                    if (character != ResourceStrings2.GetString(-49797470) && character != ResourceStrings2.GetString(-49802220) && character != ResourceStrings2.GetString(-49801087))
                    {
                        result += character;
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Uses the same window as ExtractBetween but splits it at the separator into items,
        /// skipping empty ones and dropping seven wrapper and punctuation characters from every
        /// item. An item is added only when a separator follows it inside the window.
        /// </summary>
        private List<string> SplitBetween(string text, string start, string end, string separator)
        {
            List<string> items = new List<string>();
            text = text.Trim();
            try
            {
                int startIndex = text.IndexOf(start);
                int endIndex = text.Length;
                if (!string.IsNullOrEmpty(end))
                {
                    endIndex = text.IndexOf(end);
                }
                if (startIndex == -1 || endIndex == -1)
                {
                    return items;
                }
                startIndex += start.Length;

                string current = string.Empty;
                for (int index = startIndex; index < endIndex; index++)
                {
                    string character = text[index].ToString();
                    // The separator closes the current item; empty items are skipped, so repeated
                    // separators produce none.
                    if (character == separator)
                    {
                        if (!string.IsNullOrEmpty(current))
                        {
                            items.Add(current);
                        }
                        current = string.Empty;
                    }
                    else if (character != ResourceStrings2.GetString(-49797470)
                        && character != ResourceStrings2.GetString(-49802220)
                        && character != ResourceStrings2.GetString(-49801087)
                        && character != ResourceStrings2.GetString(-49781656)
                        && character != ResourceStrings2.GetString(-49782314)
                        && character != ResourceStrings2.GetString(-49782354)
                        && character != ResourceStrings2.GetString(-49772989))
                    {
                        current += character;
                    }
                }
            }
            catch (Exception)
            {
            }
            return items;
        }

        /// <summary>
        /// Looks for a modify event at databasePath plus a fixed suffix whose details mention the
        /// name between a marker and a quote, and returns the trimmed text ExtractBetween finds
        /// after that marker; the result is empty when no event matches. The name is first cut
        /// after the first occurrence of a separator; without one, IndexOf gives -1 and the whole
        /// name is kept.
        /// </summary>
        private string ResolveObjectName(string objectName, string databasePath)
        {
            string result = string.Empty;
            objectName = objectName.Substring(objectName.IndexOf(ResourceStrings2.GetString(-49801193)) + 1);
            for (int index = 0; index < _traceEvents.Count; index++)
            {
                SQLTraceEvent traceEvent = (SQLTraceEvent)_traceEvents[index];
                if (traceEvent.ctChangeType == Ellavan.SQLA.Library.Common.ChangeType.ctModify && traceEvent.strObjectPath == databasePath + ResourceStrings2.GetString(-49772966) && traceEvent.details.Contains(ResourceStrings2.GetString(-49774494) + objectName + ResourceStrings2.GetString(-49801087)))
                {
                    // Later matching events overwrite earlier results, so the last one in file
                    // order wins.
                    result = ExtractBetween(traceEvent.details, ResourceStrings2.GetString(-49774494), ResourceStrings2.GetString(-49771495)).Trim();
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the event's application name onto the change first, so the ChangeKey built by the
        /// other overload includes it.
        /// </summary>
        private SQLChange ApplyEvent(SQLChange change, SQLTraceEvent traceEvent)
        {
            change.ApplicationName = traceEvent.appName;
            return ApplyEvent(change, traceEvent.who, traceEvent.@when, traceEvent.workstation);
        }

        private SQLChange ApplyEvent(SQLChange change, string who, string whenText, string workstation)
        {
            DateTime changeTime = DateTime.MinValue;
            try
            {
                // The shared repository parser is tried first, and MinValue from it triggers the
                // culture search.
                changeTime = global::Ellavan.SQLA.Common.Utils.Repository_Utils.ParseDateTime(whenText);
                if (changeTime == DateTime.MinValue)
                {
                    changeTime = ParseDate(whenText);
                }
                // SpecifyKind only labels the value as UTC; the clock value itself is not
                // converted.
                change.@when = DateTime.SpecifyKind(changeTime, DateTimeKind.Utc);
                change.WhenChanged = global::Ellavan.SQLA.Common.Utils.Repository_Utils.DateTimeToString(changeTime);
                change.Workstation = workstation;
                var key = new ChangeKey(who, change.@when, change.ApplicationName, change.Workstation);
                if (!_changeKeys.Contains(key))
                {
                    _changeKeys.Add(key);
                }
            }
            catch
            {
            }

            return change;
        }

        /// <summary>
        /// Parses with _dateCulture first. On failure it tries the current culture and then every
        /// culture the runtime knows, keeping the first that succeeds in _dateCulture for later
        /// calls. If nothing parses, MinValue is returned, and the key ApplyEvent builds then
        /// carries MinValue as its time.
        /// </summary>
        private DateTime ParseDate(string text)
        {
            DateTime result = DateTime.MinValue;
            try
            {
                if (!DateTime.TryParse(text, _dateCulture, DateTimeStyles.None, out result))
                {
                    List<CultureInfo> cultures = new List<CultureInfo>();
                    cultures.Add(CultureInfo.CurrentCulture);
                    // The current culture is tried before the full list, which can include it
                    // again.
                    cultures.AddRange(CultureInfo.GetCultures(CultureTypes.AllCultures));
                    foreach (CultureInfo culture in cultures)
                    {
                        try
                        {
                            result = DateTime.Parse(text, culture);
                            // Remembered so that the next call tries this culture first through
                            // TryParse.
                            _dateCulture = culture;
                            break;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Unescapes the trimmed value, then removes one leading and one trailing wrapper character
        /// when they are present; null and empty inputs are returned as they are.
        /// </summary>
        public static string RemoveString(string res)
        {
            if (!string.IsNullOrEmpty(res))
            {
                res = PrivaLio.AD_Utils.UnescapeString(res.Trim());
                if (res.StartsWith(ResourceStrings2.GetString(-49797470)))
                {
                    res = res.Remove(0, 1);
                }
                if (res.EndsWith(ResourceStrings2.GetString(-49802220)))
                {
                    res = res.Remove(res.Length - 1, 1);
                }
            }
            return res;
        }

        /// <summary>
        /// True when any item is a substring of text; an empty item always matches, because every
        /// string contains the empty string.
        /// </summary>
        private bool ContainsAny(string[] items, string text)
        {
            for (int index = 0; index < items.Length; index++)
            {
                if (text.Contains(items[index]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Exact equality wins first. Otherwise only a path containing a fixed marker is passed,
        /// together with the pattern, to the shared IsInWildcards helper; paths without the marker
        /// never match loosely.
        /// </summary>
        private bool PathMatches(string path, string pattern)
        {
            if (path == pattern)
            {
                return true;
            }
            if (!path.Contains(ResourceStrings2.GetString(-49787764)))
            {
                return false;
            }
            return PrivaLio.AD_Utils.IsInWildcards(pattern, path);
        }

        /// <summary>
        /// Each non-empty name is written with its own script writer, in the order all, filtered,
        /// statements, and the name serves as both the trace file and the trace name.
        /// </summary>
        private void WriteTraces(string traceName, string traceFilterName, string traceStmtName, int traceCountFile, bool firstCollection)
        {
            if (!string.IsNullOrEmpty(traceName))
            {
                WriteTrace(_allScriptWriter, traceName, traceCountFile, traceName);
            }
            if (!string.IsNullOrEmpty(traceFilterName))
            {
                WriteTrace(_filteredScriptWriter, traceFilterName, traceCountFile, traceFilterName);
            }
            if (!string.IsNullOrEmpty(traceStmtName))
            {
                WriteTrace(_stmtScriptWriter, traceStmtName, traceCountFile, traceStmtName);
            }
        }

        /// <summary>
        /// Inserts the server name into a fixed message template through string.Format.
        /// </summary>
        public static string GetAuditDisableWarning(string server)
        {
            return string.Format(global::Messages.GetMessage24(), server);
        }

        /// <summary>
        /// Looks up the server trace that writes to traceFile and, when GetTraceId returns a
        /// positive id, runs a command built around that id, reading at most one row. It uses its
        /// own connection, and GetTraceId opens another. Errors are logged, and the connection is
        /// always closed and disposed.
        /// </summary>
        private void CloseTrace(string traceFile)
        {
            ISqlConnectionWrapper connection = _connectionFactory.CreateConnection(_server);
            try
            {
                connection.Open();
                int traceId = GetTraceId(traceFile);
                // GetTraceId returns 0 when no trace uses the file or the query fails, so nothing
                // is sent in those cases.
                if (traceId > 0)
                {
                    // The id is placed twice into a command assembled from fixed parts;
                    // CommandTimeout is in seconds, so 600 allows ten minutes.
                    SqlDataReader reader = new SqlCommand(ResourceStrings2.GetString(-49773018) + traceId.ToString() + ResourceStrings2.GetString(-49773049) + traceId.ToString() + ResourceStrings2.GetString(-49772832), connection.SqlConnection)
                    {
                        CommandTimeout = 600
                    }.ExecuteReader(System.Data.CommandBehavior.SingleRow);
                    reader.Read();
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.TraceInformation(ResourceStrings2.GetString(-49772806) + ex.ToString());
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }
        }

        /// <summary>
        /// Runs a lookup query with the escaped file name and returns the id column of the first
        /// row as an int; no rows, a failed query or an unparsable value give 0.
        /// </summary>
        private int GetTraceId(string traceFile)
        {
            ISqlConnectionWrapper connection = _connectionFactory.CreateConnection(_server);
            try
            {
                connection.Open();
                SqlDataReader reader = new SqlCommand(BuildTraceIdQuery(traceFile), connection.SqlConnection)
                {
                    CommandTimeout = 600
                }.ExecuteReader(CommandBehavior.Default);
                if (reader.Read())
                {
                    // Only the first row is read, and its id column is converted through its
                    // string form.
                    return Convert.ToInt32(reader[ResourceStrings2.GetString(-49772834)].ToString());
                }
                reader.Close();
                reader.Dispose();
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.TraceInformation(ResourceStrings2.GetString(-49772884) + ex.ToString());
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }
            return 0;
        }

        /// <summary>
        /// Creates or overwrites TraceFileName with the shared trace encoding; AutoFlush makes each
        /// write reach the file without an explicit flush.
        /// </summary>
        private void CreateTraceWriter()
        {
            _traceWriter = new StreamWriter(TraceFileName, false, Globals.TraceFileEncoding);
            _traceWriter.AutoFlush = true;
        }

        /// <summary>
        /// If the second Open fails, the first connection is already open; Finish and
        /// RemoveOldTrace still close it through CloseConnections, which checks both fields for
        /// null.
        /// </summary>
        private void OpenConnections()
        {
            _connection = _connectionFactory.CreateConnection(_server);
            _connection.Open();
            _timeConnection = _connectionFactory.CreateConnection(_server);
            _timeConnection.Open();
        }

        /// <summary>
        /// Cleanup for Run: closes the long-lived connections, flushes and closes the trace writer
        /// when one exists, then compresses TraceFileName through Zipper.
        /// </summary>
        private void Finish()
        {
            CloseConnections();
            if (_traceWriter != null && _traceWriter.BaseStream != null)
            {
                _traceWriter.Flush();
                _traceWriter.Close();
            }
            // Called even when the writer was never created, for example after a connection
            // failure in Run.
            Zipper.CompressFile(TraceFileName);
        }

        /// <summary>
        /// Each connection is closed and disposed only if it was created; the fields keep their
        /// references afterwards.
        /// </summary>
        private void CloseConnections()
        {
            if (_connection != null)
            {
                _connection.Close();
                _connection.Dispose();
            }
            if (_timeConnection != null)
            {
                _timeConnection.Close();
                _timeConnection.Dispose();
            }
        }

        /// <summary>
        /// Writes one trace into the output file. The script writer is filled from the trace's
        /// property rows, where a property-name column decides which writer field receives the
        /// value column. Its application name is adjusted for traceCountFile, and a query is built
        /// from fixed pieces, that name and the time-corrected previous date. ExecuteAndWrite then
        /// runs the query against the server with the shared writer. Errors are traced with the
        /// server name, and the connection is always released.
        /// </summary>
        private void WriteTrace(SnapshotScriptWriter scriptWriter, string traceFile, int traceCountFile, string traceName)
        {
            // The previous date is read for TraceFileName, not for traceFile; MinValue means there
            // is none, and then no connection is opened and no query is sent for this trace.
            DateTime previousTraceDate = SqlSnapshotFunction.GetPreviousTraceDate(TraceFileName);
            if (previousTraceDate == DateTime.MinValue)
            {
                return;
            }

            ISqlConnectionWrapper connection = _connectionFactory.CreateConnection(_server);
            try
            {
                connection.Open();

                // Lcid is copied into rowCount as it stands.
                scriptWriter.rowCount = Lcid;
                scriptWriter.hostName = traceFile;
                scriptWriter.serverName = _server.Name;
                string query = BuildTraceInfoQuery(traceFile);
                SqlDataReader reader = new SqlCommand(query, connection.SqlConnection)
                {
                    CommandTimeout = 600
                }.ExecuteReader(CommandBehavior.Default);

                // Each row carries one property. Rows with other property names are ignored, and a
                // property that appears twice keeps its last value.
                while (reader.Read())
                {
                    string property = reader[ResourceStrings2.GetString(-49772913)].ToString();
                    if (property == ResourceStrings2.GetString(-49784643))
                    {
                        scriptWriter.loginName = reader[ResourceStrings2.GetString(-49780847)].ToString();
                    }
                    else if (property == ResourceStrings2.GetString(-49804529))
                    {
                        scriptWriter.applicationName = reader[ResourceStrings2.GetString(-49780847)].ToString();
                    }
                    else if (property == ResourceStrings2.GetString(-49777537))
                    {
                        scriptWriter.databaseName = reader[ResourceStrings2.GetString(-49780847)].ToString();
                    }
                    else if (property == ResourceStrings2.GetString(-49777330))
                    {
                        scriptWriter.objectName = reader[ResourceStrings2.GetString(-49780847)].ToString();
                    }
                    else if (property == ResourceStrings2.GetString(-49777545))
                    {
                        scriptWriter.eventText = reader[ResourceStrings2.GetString(-49780847)].ToString();
                    }
                }
                reader.Close();
                reader.Dispose();

                // The value read into applicationName is treated as a file name here:
                // AdjustTraceFileName renumbers it by traceCountFile and makes sure it ends with
                // the suffix.
                scriptWriter.applicationName = AdjustTraceFileName(scriptWriter.applicationName, traceCountFile);
                int timeZoneOffset = 0;
                string alias = ResourceStrings2.GetString(-49772900);
                // TimeCorrection fills timeZoneOffset through ref while the query is assembled,
                // before the offset is logged and stored in the writer; the corrected date is
                // followed by a fixed closing string.
                query = ResourceStrings2.GetString(-49772906) + alias + ResourceStrings2.GetString(-49773197) + ResourceStrings2.GetString(-49773220) + ResourceStrings2.GetString(-49773225) + ResourceStrings2.GetString(-49773269) + ResourceStrings2.GetString(-49773253) + scriptWriter.applicationName + ResourceStrings2.GetString(-49773285) + alias + ResourceStrings2.GetString(-49773082) + TimeCorrection(previousTraceDate, ref timeZoneOffset) + ResourceStrings2.GetString(-49801087);
                System.Diagnostics.Trace.TraceInformation(ResourceStrings2.GetString(-49773109) + query);
                System.Diagnostics.Trace.TraceInformation(ResourceStrings2.GetString(-49773094) + timeZoneOffset.ToString());
                scriptWriter.timeZoneOffsetHours = timeZoneOffset;
                // _traceWriter is passed by reference, so ExecuteAndWrite can replace the writer
                // that Finish later flushes and closes.
                scriptWriter.ExecuteAndWrite(_server, query, ref _traceWriter, _connectionFactory);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(_server?.ToString() + ResourceStrings2.GetString(-49773143) + ex.ToString());
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted T-SQL literal;
        /// null passes through as null. Example: a'b becomes a''b.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The escaped file name goes between a fixed query prefix and a closing string.
        /// </summary>
        private string BuildTraceIdQuery(string traceFile)
        {
            return ResourceStrings2.GetString(-49773133) + EscapeSqlText(traceFile) + ResourceStrings2.GetString(-49801087);
        }

        /// <summary>
        /// The escaped file name goes between a fixed query prefix and a closing string.
        /// </summary>
        private string BuildTraceInfoQuery(string traceFile)
        {
            return ResourceStrings2.GetString(-49773532) + EscapeSqlText(traceFile) + ResourceStrings2.GetString(-49782354);
        }

        /// <summary>
        /// Used by AdjustTraceFileName to run a query about the renumbered file name.
        /// </summary>
        private string BuildPathQuery(string traceFile)
        {
            return ResourceStrings2.GetString(-49773566) + EscapeSqlText(traceFile) + ResourceStrings2.GetString(-49773367);
        }

        /// <summary>
        /// Moves the previous trace date to the server's local time. The offset is the server's
        /// local-minus-UTC hours minus this machine's local-minus-UTC hours, each computed from
        /// ticks at 36,000,000,000 ticks per hour. Example: a server at UTC+3 and a client at UTC+1
        /// give 3 - 1 = 2, so the local date is moved forward two hours. If the server query fails,
        /// the unshifted value is returned.
        /// </summary>
        private string TimeCorrection(DateTime traceDate, ref int timeZoneOffset)
        {
            DateTime localDate = traceDate.ToLocalTime();
            // Fallback result: the date's local time with no server offset, formatted with a fixed
            // pattern.
            string result = localDate.ToString(ResourceStrings2.GetString(-49773352));
            try
            {
                DateTime serverTime = DateTime.MinValue;
                DateTime serverUtcTime = DateTime.MinValue;
                DateTime now = DateTime.Now;
                DateTime utcNow = now.ToUniversalTime();
                // Uses _timeConnection, so OpenConnections must have run first.
                SqlDataReader reader = new SqlCommand(global::ResourceStrings.ResourceText38(), _timeConnection.SqlConnection)
                {
                    CommandTimeout = 600
                }.ExecuteReader(CommandBehavior.Default);
                // If the query returns several rows the last one wins; with none, both times stay
                // MinValue and the server part of the offset is 0.
                while (reader.Read())
                {
                    // Both columns are parsed with the current culture's DateTime.Parse.
                    serverTime = DateTime.Parse(reader[ResourceStrings2.GetString(-49777965)].ToString());
                    serverUtcTime = DateTime.Parse(reader[ResourceStrings2.GetString(-49778012)].ToString());
                }
                reader.Close();
                reader.Dispose();

                // Integer division drops partial hours: a server offset of five and a half hours
                // counts as five.
                timeZoneOffset = Convert.ToInt32((serverTime.Ticks - serverUtcTime.Ticks) / 36000000000L) - Convert.ToInt32((now.Ticks - utcNow.Ticks) / 36000000000L);
                localDate = traceDate.ToLocalTime();
                localDate = localDate.AddHours(timeZoneOffset);
                result = localDate.ToString(ResourceStrings2.GetString(-49773352));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceInformation(ResourceStrings2.GetString(-49773360) + ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Renumbers a trace file name. When the last occurrence of a string B follows the last
        /// occurrence of a string A, the number between that B and the last occurrence of a string
        /// C is read and reduced by traceCountFile - 1. Example: headB12Ctail with traceCountFile 3
        /// gives 12 - 3 + 1 = 10 and becomes headB10 plus the suffix. A result of zero or less
        /// drops B and the number. Any failure, including an unparsable number, restores the
        /// original name.
        /// </summary>
        private string AdjustTraceFileName(string fileName, int traceCountFile)
        {
            string result = fileName;
            try
            {
                // Otherwise the name is kept, and only the suffix check at the end applies.
                if (fileName.LastIndexOf(ResourceStrings2.GetString(-49778806)) < fileName.LastIndexOf(ResourceStrings2.GetString(-49799238)))
                {
                    int number = Convert.ToInt32(fileName.Substring(fileName.LastIndexOf(ResourceStrings2.GetString(-49799238)) + 1, fileName.LastIndexOf(ResourceStrings2.GetString(-49801193)) - fileName.LastIndexOf(ResourceStrings2.GetString(-49799238)) - 1)) - traceCountFile + 1;
                    if (number > 0)
                    {
                        result = fileName.Remove(fileName.LastIndexOf(ResourceStrings2.GetString(-49799238))) + ResourceStrings2.GetString(-49799238) + number.ToString() + ResourceStrings2.GetString(-49773417);
                    }
                    else
                    {
                        // Numbers of zero or less leave only the part before B plus the suffix.
                        result = fileName.Remove(fileName.LastIndexOf(ResourceStrings2.GetString(-49799238))) + ResourceStrings2.GetString(-49773417);
                    }
                    // The reader is opened and closed without reading: the query only has to
                    // succeed, otherwise the catch restores the original name.
                    SqlDataReader reader = new SqlCommand(BuildPathQuery(result), _timeConnection.SqlConnection)
                    {
                        CommandTimeout = 600
                    }.ExecuteReader(CommandBehavior.Default);
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception)
            {
                result = fileName;
            }
            // The suffix is appended when missing, ignoring case, so every result ends with it.
            if (!result.EndsWith(ResourceStrings2.GetString(-49773417), StringComparison.OrdinalIgnoreCase))
            {
                result += ResourceStrings2.GetString(-49773417);
            }
            return result;
        }
    }
}

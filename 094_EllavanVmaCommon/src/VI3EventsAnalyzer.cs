/*
 * Reads zipped event-log files line by line, turns each line into an ELEntry, and uses the events
 * to record who made each change in a CRVMChanges list; some events also add change records of
 * their own ("Datastore", logon and failed-logon entries). ProcessEvents asks
 * CalcAllEventFilesToProcess for the event files of the earlier and the later snapshot and streams
 * each through ProcessEventFile, which drops repeated event keys and passes the rest to
 * ProcessEvent to dispatch by event type. Events that create no record of their own, if they fall
 * inside the date window, go to loadWhoChangeVMWare, which matches them to existing changes and
 * stamps user and time through SetWhoChangedChange. Three static collections outlive a single
 * call: a set of event keys already turned into records, and two caches of parsed identifier
 * segments. After all files are read, each change credited to several users is split into one
 * change per user.
 */
using Ellavan.Common.Compression;
using Ellavan.Vma.Common.Configurations;
using PrivaLio;
using PrivaLio.DataBase;
using PrivaLio.DataBase.CRVM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Ellavan.Vma.Common
{
    partial class VI3EventsAnalyzer
    {
        /// <summary>
        /// Keys of events already turned into a record by the VI3_EVENT_TASK_DS_ENTER_MM and
        /// completed-task "OK" paths. Because the set is static, a key recorded during one
        /// ProcessEvents call can still suppress the same key in a later call in the same process.
        /// </summary>
        static HashSet<string> eventKeyStrings = new HashSet<string>();
        /// <summary>
        /// Memo for getObjectName: maps a full identifier to its text after the last '/', so
        /// repeated lookups across events and calls skip the substring work.
        /// </summary>
        static Dictionary<string, string> eventObjectNames = new Dictionary<string, string>();
        /// <summary>
        /// Memo for getFolderType: maps a backslash-separated identifier to its second-to-last
        /// segment.
        /// </summary>
        static Dictionary<string, string> eventFolderTypes = new Dictionary<string, string>();
        /// <summary>
        /// Fills who-changed data on the caller's change list in place. It may insert extra change
        /// elements and raise the added, removed and modified counters, and it returns nothing.
        /// Exceptions from finding or reading an event file, cancellation included, propagate to
        /// the caller.
        /// </summary>
        public static void ProcessEvents(AuditTargetsHolder ruleObject, 
            string logonUserFilter, string logonDomainFilter, CRVMChanges changes, string dir,
            string configId, CancellationToken cancellToken)
        {
            // Keys seen during this call, shared by both files, so an event line whose key already
            // appeared in the earlier file is skipped when it turns up again in the later one.
            HashSet<string> ktScource = new HashSet<string>();

            // Yields the earlier and the later snapshot event file in that order, and either may
            // be null; it yields nothing when no directory can be derived. The out values bound
            // the event window, and DateTime.MinValue means no bound.
            var files = CalcAllEventFilesToProcess(dir, configId, out DateTime minDateTime, out DateTime maxDateTime);
            // With no changes to attribute, only the later file is read, so the run just collects
            // the records that events create themselves.
            bool is_ready = changes.changes.Count == 0;

            if (is_ready)
            {
                Trace.TraceInformation($"Processing events for getting information about None creation and modifications [All Events]");
            }
            else
            {
                Trace.TraceInformation("Processing events for the interval [{0},{1}]", minDateTime, maxDateTime);
            }

            int EventCounter = 0, eventsSkippedbyDate = 0, eventsFilteredOut = 0, eventsSkippedRecurrent = 0;
            foreach (var file in files)
            {
                // A null entry means no event file matched that snapshot's prefix.
                if (file == null)
                    continue;
                // files.Last() re-reads the sequence on each pass. Strings compare by value here,
                // so if both entries name the same path, each pass counts as the last file.
                var is_lastfile = file == files.Last();
                if(is_ready && !is_lastfile)
                {
                    continue;
                }
                // The lower bound applies only to the first file; other files get
                // DateTime.MinValue, which ProcessEvent treats as no lower bound, while the upper
                // bound applies to both. Example: with a window of [08:00,12:00], a 07:00 event in
                // the later file still passes.
                var processedCounters = ProcessEventFile(ktScource, ruleObject, logonUserFilter, logonDomainFilter, changes,
                    file == files.First() ? minDateTime : DateTime.MinValue, maxDateTime, file, is_lastfile, cancellToken);
                EventCounter += processedCounters.processedEvents;
                eventsFilteredOut += processedCounters.skippedEvents;
                eventsSkippedbyDate += processedCounters.beforeIntervalEvents;
                eventsSkippedRecurrent += processedCounters.recurrentEvents;
            }
            // Totals across files. "Filtered out" counts only events dropped by the logon user
            // filter, and those events are also included in the processed total.
            Trace.TraceInformation($"Processed {EventCounter} events total - skipped by date {eventsSkippedbyDate}, recurrent {eventsSkippedRecurrent}, filtered out {eventsFilteredOut}");
            var changeNum = "# of changes: ";
            var changesListNum = changes.changes.Count;
            Trace.TraceInformation(changeNum + changesListNum.ToString());
            // Splits every change credited to more than one user into one change per user.
            // Example: ch sits at index 3 with {alice, bob}. alice is kept for ch, a clone for bob
            // is inserted at index 3, and i moves to 4, which is where ch now sits. The loop's own
            // i++ then steps past ch, so no element is revisited. Hashtable enumeration order
            // decides which user stays on the original.
            for (int i = 0; i < changes.changes.Count; i++)
            {
                CRVMChangeElem ch = (CRVMChangeElem)changes.changes[i];
                if (ch.hWhoChanged.Count > 1)
                {
                    (string description, DateTime date) lastWho = (null, default);
                    foreach (DictionaryEntry entry in ch.hWhoChanged)
                    {
                        // The first enumerated user is held back for the original element; every
                        // later user gets a clone.
                        if (lastWho.description == null)
                        {
                            lastWho.description = (string)entry.Key;
                            lastWho.date = (DateTime)(entry.Value);
                        }
                        else
                        {
                            // clone ch
                            MemoryStream ms = new MemoryStream();
                            BinaryFormatter bf = new BinaryFormatter();
                            // Makes a copy by serializing ch and deserializing it with
                            // BinaryFormatter, so the clone gets its own copies of the serialized
                            // fields. PropsTbl is then pointed back at the original's instance, so
                            // the two elements share property data.
                            bf.Serialize(ms, ch);
                            ms.Position = 0;
                            var objChNew = (bf.Deserialize(ms) as CRVMChangeElem);
                            objChNew.PropsTbl = ch.PropsTbl;
                            // The clone carries just this user, and that user's time becomes the
                            // clone's change time.
                            objChNew.hWhoChanged = new Hashtable() { { entry.Key, entry.Value } };
                            objChNew.when = (DateTime)(entry.Value);
                            changes.changes.Insert(i++, objChNew);
                            // Each clone counts as one more change of the original's type; change
                            // types not listed leave the counters untouched.
                            switch (ch.ctChangeType)
                            {
                                case ChangeType.ctRemove:
                                    changes.removed++;
                                    break;
                                case ChangeType.ctAdd:
                                    changes.added++;
                                    break;
                                case ChangeType.ctModify:
                                    changes.modified++;
                                    break;
                            }
                            
                        }
                    }
                    // The original is cut down to the held-back user only after the enumeration
                    // ends, since a Hashtable cannot be modified while it is being enumerated.
                    ch.hWhoChanged.Clear();
                    ch.hWhoChanged.Add(lastWho.description, lastWho.date);
                    ch.when = lastWho.date;
                }
            }
            Trace.TraceInformation($"Event processing complete - {changes.changes.Count} changes");
            // The display string is built only now, after splitting, from each element's final who
            // table.
            foreach (CRVMChangeElem elem in changes.changes)
            {
                elem.who = elem.GetWhoChangedString();
            }
        }


        /// <summary>
        /// Finds the event files of two snapshots. Both arguments are used as path prefixes: the
        /// directory comes from the first non-empty one, and every file in it with the events
        /// extension is listed. For each prefix, the first listed file that starts with it is
        /// picked. The lower bound is read from the earlier file and shifted by its offset; the
        /// upper bound is read from the later file as is.
        /// </summary>
        static IEnumerable<string> CalcAllEventFilesToProcess(string filesDir, string configId, 
            out DateTime minDateTime, out DateTime maxDateTime)
        {
            minDateTime = DateTime.MinValue;
            maxDateTime = DateTime.MinValue;
            // filesDir takes precedence. When both arguments are empty, the null path gives a null
            // directory and the method returns no files.
            string fileSearch0 = null;
            if (!string.IsNullOrEmpty(filesDir))
                fileSearch0 = filesDir;
            else if (!string.IsNullOrEmpty(configId))
                fileSearch0 = configId;
            // Path.GetDirectoryName returns null for a null input or a root path; both bounds then
            // stay at MinValue.
            string dirPath = Path.GetDirectoryName(fileSearch0);
            if (dirPath == null)
                return Enumerable.Empty<string>();
            string[] files = Directory.GetFiles(dirPath, "*" + SnapshotHelper.GetEventsFileExt(), SearchOption.TopDirectoryOnly);
            // A prefix with no matching file leaves that side null, and the caller skips it.
            var prevSnapshotEventFileName = string.IsNullOrEmpty(filesDir) ? null : files.Where(s => s.StartsWith(filesDir)).FirstOrDefault();
            var postSnapshotEventFileName = string.IsNullOrEmpty(configId) ? null : files.Where(s => s.StartsWith(configId)).FirstOrDefault();
            if (prevSnapshotEventFileName != null)
            {
                DateTime eventFileDt = DateTime.MinValue;
                // The timestamp parsed from the file name is only logged; a parse failure leaves
                // it at MinValue.
                try
                {
                    eventFileDt = SnapshotHelper.ParseFileName(prevSnapshotEventFileName, false);
                }
                catch { }
                TimeSpan tsLocalUTC;
                minDateTime = VI3EventsCollector.GetDateTimeFromEvtFile(prevSnapshotEventFileName, out tsLocalUTC);
                Trace.TraceInformation("LocalTime {0} {1} Snapshot File {2}", minDateTime, tsLocalUTC, eventFileDt);
                // Moves the bound back by the offset reported for the file: 10:00 with an offset
                // of +2h becomes 08:00. The later file's time gets no such shift.
                if (minDateTime != DateTime.MinValue)
                    minDateTime = minDateTime.AddSeconds(-tsLocalUTC.TotalSeconds);
            }
            if (postSnapshotEventFileName != null)
            {
                TimeSpan tsLocalUTC;
                maxDateTime = VI3EventsCollector.GetDateTimeFromEvtFile(postSnapshotEventFileName, out tsLocalUTC);
                Trace.TraceInformation("LocalTime {0}", maxDateTime);
            }
            // This return yields exactly two entries, the earlier file first.
            return new string[] { prevSnapshotEventFileName, postSnapshotEventFileName };
        }

        /// <summary>
        /// Streams one event file and returns its counters. The file is a zip archive whose first
        /// entry holds one event per line in UTF-8. The key set is shared with the caller, so
        /// de-duplication spans files. Any exception ends the read and is rethrown, after the file
        /// is deleted unless it is the later snapshot's file.
        /// </summary>
        static (int processedEvents, int skippedEvents, int beforeIntervalEvents, int recurrentEvents) ProcessEventFile(
            HashSet<string> ktScource, AuditTargetsHolder ruleObject, 
            string logonUserFilter, string logonDomainFilter, CRVMChanges changes, 
            DateTime minEventDateTime, DateTime maxEventDateTime, string eventFile, bool is_lastfile, CancellationToken cancellToken)
        {
            (int processedEvents, int skippedEvents, int beforeIntervalEvents, int recurrentEvents) counters = (0, 0, 0, 0);
            try
            {
                using (ZipArchiveStream zas = new ZipArchiveStream(eventFile, CompressionMode.Decompress, true))
                    using (var sr = new StreamReader(zas, System.Text.Encoding.UTF8))
                    {
                        // Positions the stream on the archive's first entry; later entries are not
                        // read.
                        zas.GetNextEntry();
                        for (;;)
                        {
                            // Checked once per line. The resulting OperationCanceledException is
                            // caught below like any other exception, so cancelling while a
                            // non-last file is read also deletes that file.
                            cancellToken.ThrowIfCancellationRequested();
                            var line = sr.ReadLine();
                            if (line == null)
                                break;
                            ELEntry ele = new ELEntry(line);
                            string kt = ele.GetStringProperty(ELEntry.EL_KT);
                            // Only a non-empty key can cause a skip, and skipped repeats count
                            // toward none of the totals. Events with an empty or missing key are
                            // never skipped here.
                            if (!string.IsNullOrEmpty(kt))
                            {
                                if (ktScource.Contains(kt))
                                    continue;
                            }
                            // The key is added even when it is empty; such an entry never affects
                            // the check above.
                            ktScource.Add(kt);
                            // The filter is a substring test against the filter text: with a
                            // filter of "alice;bob", an event from "bob" is dropped. Dropped
                            // events count as both processed and skipped, and they never reach
                            // ProcessEvent.
                            if (!string.IsNullOrEmpty(logonUserFilter)
                                && !string.IsNullOrEmpty(ele.GetStringProperty(ELEntry.EL_SUSER)) 
                                && logonUserFilter.Contains(ele.GetStringProperty(ELEntry.EL_SUSER)))
                            {
                                counters.processedEvents++;
                                counters.skippedEvents++;
                            }
                            else
                            {
                                // Every other event is dispatched. Its interval and recurrent
                                // counts feed the totals; ProcessEvent reports no filtered count
                                // of its own.
                                var processedCounters = ProcessEvent(minEventDateTime, maxEventDateTime, ruleObject, logonDomainFilter,
                                    ele, changes, is_lastfile);
                                counters.processedEvents += processedCounters.processedEvents;
                                counters.beforeIntervalEvents += processedCounters.beforeIntervalEvents;
                                counters.recurrentEvents += processedCounters.recurrentEvents;
                            }
                        }
                    }
            }
            catch
            {
                // The later snapshot's file is kept on failure. An earlier file that fails to read
                // is removed, and a failed delete is only logged.
                if (!is_lastfile)
                {
                    Trace.TraceWarning($"ProcessEventFile {eventFile} failed with an exception - deleting");
                    try{ File.Delete(eventFile); }
                    catch (Exception e)
                    {
                        Trace.TraceWarning($"ProcessEventFile Deleting file {eventFile} failed with an exception {e.Message}");
                    }
                }
                // Rethrown in both cases, so one unreadable file aborts the whole ProcessEvents
                // run.
                throw;
            }
            return counters;
        }

        /// <summary>
        /// Dispatches one event by type and returns (processed, skipped by the date window,
        /// credited to existing changes). VI3_EVENT_TASK_DS_ENTER_MM, completed-task, logon and
        /// failure events may create their own records, and logoff events are dropped. Every other
        /// event type, and completed tasks that created nothing, goes through the date window and
        /// then to loadWhoChangeVMWare.
        /// </summary>
        static (int processedEvents, int beforeIntervalEvents, int recurrentEvents)
                                                                ProcessEvent(
            DateTime minEventDateTime, DateTime maxEventDateTime,
            AuditTargetsHolder auditTargetsHolder,
            string logonDomainFilter,
            ELEntry ele, CRVMChanges changes, bool is_lastfile)
        {
            var processedEvents = 0;
            var cntIntervalSkipped = 0;
            var recurrentEvents = 0;
            var checkInterval = false;
            // A null or non-string value here falls to the default branch.
            string eventType = ele.m_props[ELEntry.EL_EVENTTYPE] as string;
            switch (eventType)
            {
                case VI3_EVENT_TASK_DS_ENTER_MM:
                    {
                        string kt = ele.GetStringProperty(ELEntry.EL_KT);
                        // Skips unless (the key is empty and this is the last file) or (the key is
                        // non-empty and not yet in eventKeyStrings). Example: a keyed event
                        // already recorded in an earlier call is skipped without being counted,
                        // and an unkeyed event is used only from the last file.
                        if (!(string.IsNullOrEmpty(kt) && is_lastfile) &&
                            (string.IsNullOrEmpty(kt) || eventKeyStrings.Contains(ele.m_props[ELEntry.EL_KT] as string)))
                            break;
                        if (!string.IsNullOrEmpty(kt))
                            eventKeyStrings.Add(kt);
                        // Counts as processed only when a record was created, that is, when a
                        // non-empty datastore path was found.
                        if (MakeWhoChangedChanges(logonDomainFilter, ele, changes))
                            processedEvents++;
                        break;
                    }
                case VI3_EVENT_TASK_COMPLETE:
                    // If no record is produced, the event is handled like an unknown type: date
                    // window first, then matching against existing changes.
                    if (TaskCompleteOrFailedMakeModify(auditTargetsHolder, logonDomainFilter, ele, changes, is_lastfile))
                        processedEvents++;
                    else
                        checkInterval = true;
                    break;
                case VI3_EVENT_TASK_LOGON_USER:
                    // Logon records come only from the last file and only when the LOGON audit
                    // target is set; otherwise the event is neither counted nor matched.
                    if (is_lastfile && auditTargetsHolder.HasTarget(AuditTarget.LOGON))
                    {
                        changeLogonFailedLogon(logonDomainFilter, ele, changes);
                        processedEvents++;
                    }
                    break;
                case VI3_EVENT_TASK_FAILURE_LOGON:
                case VI3_EVENT_TASK_FAILURE:
                    // Both failure event types become failed-logon records under the same
                    // conditions, using the FAILED_LOGON target.
                    if (is_lastfile && auditTargetsHolder.HasTarget(AuditTarget.FAILED_LOGON))
                    {
                        changeLogonFailedLogon(logonDomainFilter, ele, changes);
                        processedEvents++;
                    }
                    break;
                // Logoff events are dropped without being counted or matched.
                case VI3_EVENT_TASK_LOGOFF_USER:
                    break;
                default:
                    checkInterval = true;
                    break;
            }
            // Both ends of the window are inclusive, and a bound of DateTime.MinValue is open.
            // With [08:00,12:00], a 12:00 event passes and a 07:59 event counts as skipped.
            if (checkInterval)
            {
                var parsedDate = SnapshotHelper.ParseDateTime(ele.GetStringProperty(ELEntry.EL_EVENTDATETIME));
                if ((minEventDateTime == DateTime.MinValue || parsedDate >= minEventDateTime) &&
                    (maxEventDateTime == DateTime.MinValue || parsedDate <= maxEventDateTime))
                {
                    processedEvents++;
                    // Counts as recurrent when the event was credited to at least one existing
                    // change.
                    recurrentEvents += loadWhoChangeVMWare(changes, ele) ? 1 : 0;
                }
                else cntIntervalSkipped++;
            }
            return (processedEvents, cntIntervalSkipped, recurrentEvents);
        }

        /// <summary>
        /// Handles a completed-task event by its status. An "OK" status may create a record through
        /// MakeWhoChangedChanges. The two logon statuses may create logon or failed-logon records
        /// from the last file when the matching audit target is set. Returns false whenever no
        /// record is created, which sends the caller down the date-window path.
        /// </summary>
        static bool TaskCompleteOrFailedMakeModify(AuditTargetsHolder auditTargetsHolder, 
            string logonDomainFilter, ELEntry ele, CRVMChanges changes, bool is_lastfile)
        {
            switch (ele.GetStringProperty(ELEntry.EL_STATUS))
            {
                case "OK":
                    {
                        string kt = ele.GetStringProperty(ELEntry.EL_KT);
                        // Skips when (the key is non-empty or this is the last file) and (the key
                        // is empty or already recorded). Traced: a new non-empty key proceeds; an
                        // empty key proceeds only outside the last file; a recorded key never
                        // proceeds. This differs from the VI3_EVENT_TASK_DS_ENTER_MM check in
                        // ProcessEvent, where empty keys proceed only in the last file.
                        if ((!string.IsNullOrEmpty(kt) || is_lastfile) &&
                            (string.IsNullOrEmpty(kt) || eventKeyStrings.Contains(ele.m_props[ELEntry.EL_KT] as string)))
                            break;
                        if (!string.IsNullOrEmpty(kt))
                            eventKeyStrings.Add(kt);
                        if (MakeWhoChangedChanges(logonDomainFilter, ele, changes))
                            return true;
                    }
                    break;
                case ELEntry.EL_LOGON_TYPE_LOGON:
                    if (is_lastfile && auditTargetsHolder.HasTarget(AuditTarget.LOGON))
                    {
                        changeLogonFailedLogon(logonDomainFilter, ele, changes);
                        return true;
                    }
                    break;
                case ELEntry.EL_LOGON_TYPE_FAILED_LOGON:
                    if (is_lastfile && auditTargetsHolder.HasTarget(AuditTarget.FAILED_LOGON))
                    {
                        changeLogonFailedLogon(logonDomainFilter, ele, changes);
                        return true;
                    }
                    break;
            }
            return false;
        }
        /// <summary>
        /// Appends a new record for a logon, logoff or failed-logon event. The record is credited
        /// to the event's user at the event time and uses the "VMware Virtual Machine" object type,
        /// which loadWhoChangeVMWare skips. It carries details for the message, session and source
        /// address when those properties are present. An event type not listed below leaves the
        /// type at ctNone.
        /// </summary>
        static void changeLogonFailedLogon(string logonDomainFilter, ELEntry ele, CRVMChanges changes)
        {
            var dynUserPath = new CRVMChangeElem();
            var username = AD_Utils.UnescapeString(ele.GetStringProperty(ELEntry.EL_USERNAME));
            dynUserPath.when = SnapshotHelper.ParseDateTime(
                AD_Utils.UnescapeString(ele.GetStringProperty(ELEntry.EL_EVENTDATETIME)));
            // The who table holds a single entry: the user mapped to the event time.
            dynUserPath.hWhoChanged[username] = dynUserPath.when;

            string objectName = null;
            dynUserPath.ctChangeType = ChangeType.ctNone;
            switch (ele.GetStringProperty(ELEntry.EL_EVENTTYPE))
            {
                case VI3_EVENT_TASK_LOGON_USER:
                    dynUserPath.ctChangeType = ChangeType.LOGON;
                    break;
                case VI3_EVENT_TASK_LOGOFF_USER:
                    dynUserPath.ctChangeType = ChangeType.LOGOFF;
                    break;
                case VI3_EVENT_TASK_FAILURE_LOGON:
                case VI3_EVENT_TASK_FAILURE:
                    dynUserPath.ctChangeType = ChangeType.FAILED_LOGON;
                    // Failure events keep their details text as a detail whose old and new values
                    // are equal.
                    var detailsMsg = ele.GetStringProperty(ELEntry.EL_DETAILSMSG);
                    if (!string.IsNullOrEmpty(detailsMsg))
                    {
                        dynUserPath.arrDetails.Add(new CRVMChangeDetails()
                        {
                            strPropName = PROP_DETAILSMSG,
                            strPropNameVMWare = PROP_DETAILSMSG,
                            strNewVal = detailsMsg,
                            strOldVal = detailsMsg
                        });
                    }
                    break;
                case VI3_EVENT_TASK_COMPLETE:
                    // Here the status decides: the logon constant gives LOGON, and any other
                    // status gives FAILED_LOGON. The session name is looked for in the details
                    // text first.
                    dynUserPath.ctChangeType = (ele.GetStringProperty(ELEntry.EL_STATUS) == ELEntry.EL_LOGON_TYPE_LOGON)?
                                                    ChangeType.LOGON : ChangeType.FAILED_LOGON;
                    objectName = ParseUserLogoffString(ele.GetStringProperty(ELEntry.EL_DETAILSMSG));
                    break;
            }

            dynUserPath.strObjectType = "VMware Virtual Machine";

            // Segments are appended as opening brackets without closing ones: folder "F1" and
            // datacenter "DC1" give "[Folder:F1[Datacenter:DC1".
            var folderPath = new StringBuilder();
            var folderName = ele.GetStringProperty(ELEntry.EL_LOGONFOLDER);
            if (!string.IsNullOrEmpty(folderName))
                folderPath.Append("[Folder:" + ele.GetStringProperty(ELEntry.EL_LOGONFOLDER));
            var datacenter = ele.GetStringProperty(ELEntry.EL_LOGONDC);
            if (!string.IsNullOrEmpty(datacenter))
                folderPath.Append("[Datacenter:" + ele.GetStringProperty(ELEntry.EL_LOGONDC));
            dynUserPath.strObjectPath = folderPath.ToString();

            // When neither property is present, the logon domain filter string becomes the path.
            if (string.IsNullOrEmpty(dynUserPath.strObjectPath))
                dynUserPath.strObjectPath = logonDomainFilter;
            // Each record gets a fresh random GUID, so two identical events still produce records
            // with different identifiers.
            dynUserPath.strObjectGuid = Guid.NewGuid().ToString();

            // The session property is used only when the details parse produced nothing.
            objectName = objectName ?? ele.GetStringProperty(ELEntry.EL_SESSION);
            if (!string.IsNullOrEmpty(objectName))
            {
                dynUserPath.arrDetails.Add(new CRVMChangeDetails()
                {
                    strPropName = PROP_SESSION,
                    strPropNameVMWare = PROP_SESSION,
                    strNewVal = objectName,
                    strOldVal = objectName
                });
            }
            // The source address is stored the same way, with equal old and new values.
            var sourceIp = ele.GetStringProperty(ELEntry.EL_SOURCEIP);
            if (!string.IsNullOrEmpty(sourceIp))
            {
                dynUserPath.arrDetails.Add(new CRVMChangeDetails()
                {
                    strPropName = PROP_SOURCEIP,
                    strPropNameVMWare = PROP_SOURCEIP,
                    strNewVal = sourceIp,
                    strOldVal = sourceIp
                });
            }

            changes.changes.Add(dynUserPath);
        }
        /// <summary>
        /// Splits on "CN=" and, when the text after the first marker splits again on "/CN=",
        /// returns the trimmed part before that; otherwise it returns null, and the caller falls
        /// back to the session property. The input must not be null.
        /// </summary>
        static string ParseUserLogoffString(string userPath)
        {
            var splits = userPath.Split(new string[] { "CN=" }, StringSplitOptions.None);
            if(splits.Length > 1)
            {
                splits = splits[1].Split(new string[] { "/CN=" }, StringSplitOptions.None);
                if (splits.Length > 1)
                    return splits[0].Trim();
            }
            return null;
        }
        /// <summary>
        /// Tries to build a modify record of type "Datastore" from the event. The path comes from
        /// the datastore name for VI3_EVENT_TASK_DS_ENTER_MM events, or from the details text of
        /// completed tasks with status "OK"; any other case leaves it empty. An empty path means no
        /// record and a false return. The record carries one full-formatted detail with null
        /// values, and the event user at the event time, which may have been adjusted.
        /// </summary>
        static bool MakeWhoChangedChanges(string logonDomainFilter, ELEntry ele, CRVMChanges changes)
        {
            var ch = new CRVMChangeElem();
            var username = AD_Utils.UnescapeString(ele.GetStringProperty(ELEntry.EL_USERNAME));
            ch.when = SnapshotHelper.ParseDateTime(
                AD_Utils.UnescapeString(ele.GetStringProperty(ELEntry.EL_EVENTDATETIME)));
            ch.ctChangeType = ChangeType.ctModify;
            var eventTypeString = ele.GetStringProperty(ELEntry.EL_EVENTTYPE);
            switch(eventTypeString)
            {
                case VI3_EVENT_TASK_DS_ENTER_MM:
                    ch.strObjectPath = ele.GetStringProperty(ELEntry.EL_DATASTORENAME);
                    break;
                case VI3_EVENT_TASK_COMPLETE:
                    if (ele.GetStringProperty(ELEntry.EL_STATUS) == "OK")
                    {
                        // Takes the text after "Added Datastore:" up to the first comma: "Added
                        // Datastore: ds01, host x" yields "ds01". With no match, Groups[1].Value
                        // is empty and no record is made.
                        ch.strObjectPath =
                            Regex.Match(AD_Utils.UnescapeString(ele.GetStringProperty(ELEntry.EL_DETAILSMSG)),
                                "Added Datastore\\:\\s*([^,]+)").Groups[1].Value;
                        // The record time may be replaced by the completion time written in the
                        // details text.
                        ch.when = EventChangeTime(ch.when, ele.GetStringProperty(ELEntry.EL_DETAILSMSG));
                    }
                    break;
            }
            if (string.IsNullOrEmpty(ch.strObjectPath)) 
            { 
                // Only VI3_EVENT_TASK_DS_ENTER_MM events without a datastore name are logged; the
                // completed-task case returns false silently.
                if (ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_DS_ENTER_MM)
                {
                    Ellavan.Vma.Common.Logging.TraceHelper.TraceDebug("Monitoring exception due to a change in datastore association:" + 
                        ele.GetStringProperty(ELEntry.EL_EVENTTYPE));
                }
                return false;
            }
            // Set after the possible time replacement, so the user entry and the record share the
            // same time.
            ch.hWhoChanged[username] = ch.when;
            ch.strObjectType = "Datastore";
            ch.strObjectGuid = Guid.NewGuid().ToString();
            ch.arrDetails.Add(new CRVMChangeDetails()
            {
                strPropName = PROP_FULLFORMATTED,
                strPropNameVMWare = PROP_FULLFORMATTED,
                strNewVal = null,
                strOldVal = null
            });

            changes.changes.Add(ch);
            return true;
        }

        /// <summary>
        /// Extract change datatime from EVT event if event was queued
        /// "Status: Error - Task (scheduled-task-7):  Completed at Mon Jun 29 11:00:57 2020. (This operation was queued an estimated 41786087 ms ago)"
        /// </summary>
        /// <param name="eventLogTime">original eventTime</param>
        /// <param name="fieldDetailsMsg">Estimated event queued time</param>
        /// <returns></returns>
        static DateTime EventChangeTime(DateTime eventLogTime, string fieldDetailsMsg)
        {
            // Returns the completion time stated after "Completed at" in the details text, or the
            // given time when that text cannot be found or parsed.
            try
            {
                // The pattern captures lazily up to the first ". " after "Completed at", so for
                // the message shown above the capture ends at the year. With no match the capture
                // is empty, DateTime.Parse throws FormatException, and the catch keeps the
                // original time. DateTime.Parse reads the text using the current culture.
                DateTime changeTimeEvalw = DateTime.Parse(
                    Regex.Match(AD_Utils.UnescapeString(fieldDetailsMsg),
                                "Completed at\\s*(?<=Completed at\\s)(.+?)(?=\\. )").Groups[1].Value);
                string debugString = $"EventChangeTime parsed EVT Event estimated runtime {changeTimeEvalw}"; 
                Ellavan.Vma.Common.Logging.TraceHelper.TraceDebug(debugString);
                eventLogTime = changeTimeEvalw;
            }
            catch (Exception e)
            {
                Ellavan.Vma.Common.Logging.TraceHelper.TraceDebug("EventChangeTime Parsing" +
                    fieldDetailsMsg + " exception " + e.Message);
            }
            return eventLogTime;
        }

        /// <summary>
        /// Credits the event's user on an existing change. With override_prev the who table is
        /// cleared first. A user already present keeps the later of the stored and the new time,
        /// unless the stored value is not a DateTime, in which case it is left alone; a new user is
        /// added with the event time. The change time only moves forward. Example: stored 10:00 and
        /// event 11:00 give 11:00, while event 09:00 leaves 10:00. With autoEventTime the time
        /// comes from EventChangeTime.
        /// </summary>
        static void SetWhoChangedChange(CRVMChangeElem chDS, ELEntry ele, bool override_prev, bool autoEventTime)
        {
            var eventLogTime = SnapshotHelper.ParseDateTime(AD_Utils.UnescapeString(ele.GetStringProperty(ELEntry.EL_EVENTDATETIME)));
            eventLogTime = autoEventTime? EventChangeTime(eventLogTime, ele.GetStringProperty(ELEntry.EL_DETAILSMSG)): eventLogTime;
            var username = AD_Utils.UnescapeString(ele.GetStringProperty(ELEntry.EL_USERNAME));
            if (override_prev)
                chDS.hWhoChanged.Clear();
            if (chDS.hWhoChanged.Contains(username))
            {
                if (chDS.hWhoChanged[username] != null && chDS.hWhoChanged[username].GetType() == typeof(DateTime))
                {
                    if (eventLogTime > (DateTime)chDS.hWhoChanged[username])
                        chDS.hWhoChanged[username] = eventLogTime;
                }
            }
            else
                chDS.hWhoChanged[username] = eventLogTime;
            if (eventLogTime > chDS.when)
                chDS.when = eventLogTime;
        }

        /// <summary>
        /// Returns the text after the last '/', cached per input. "dc/vm/web01" gives "web01" and
        /// "a/" gives "". A string without '/' is returned whole, since LastIndexOf yields -1 and
        /// the start index becomes 0.
        /// </summary>
        static string getObjectName(string objValue)
        {
            string actualObjName;
            if (!eventObjectNames.TryGetValue(objValue, out actualObjName))
            {
                var iEOV = objValue.LastIndexOf("/") + 1;
                if (iEOV < objValue.Length)
                    actualObjName = objValue.Substring(iEOV);
                else
                    actualObjName = string.Empty;
                eventObjectNames[objValue] = actualObjName;
            }
            return actualObjName;
        }
        /// <summary>
        /// Returns the second-to-last backslash-separated segment, cached per input:
        /// "root\hosts\esx1" gives "hosts", and a string with no backslash gives "".
        /// </summary>
        static string getFolderType(string value)
        {
            string actual;
            if (!eventFolderTypes.TryGetValue(value, out actual))
            {
                string[] os = value.Split(new Char[] { '\\' });
                if (os.Length > 1)
                    actual = os[os.Length - 2];
                else
                    actual = String.Empty;
                eventFolderTypes[value] = actual;
            }
            return actual;
        }
        /// <summary>
        /// Credits one event to every existing change it matches and returns whether any matched.
        /// For each change the rules are tried in order. Most end with continue, so the first one
        /// that fits calls SetWhoChangedChange and moves on to the next change; one event can
        /// therefore be credited to many changes. Events of type VI3_EVENT_TASK_DS_RECONFIGURED are
        /// never matched.
        /// </summary>
        static bool loadWhoChangeVMWare(CRVMChanges changes, ELEntry ele)
        {
            CRVMChangeElem prevChange = null;

            if(ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_DS_RECONFIGURED)
            {
                return false;
            }
            bool found = false;
            foreach (CRVMChangeElem change in changes.changes)
            {
                prevChange = change;
                // Records of this type, such as those made by changeLogonFailedLogon, are never
                // credited here.
                if (prevChange.strObjectType == "VMware Virtual Machine")
                    continue;

                // Records of this type match any event whose status is one of the two create
                // statuses, with no name check.
                if (prevChange.strObjectType == VirtualObject_folder)
                {
                    if (ele.GetStringProperty(ELEntry.EL_STATUS) == VI3_EVENT_TASK_CREATE_FIN ||
                        ele.GetStringProperty(ELEntry.EL_STATUS) == VI3_EVENT_TASK_CREATE_INT)
                    {
                        SetWhoChangedChange(prevChange, ele, false, false);
                        found = true;
                        continue;
                    }
                }

                // For these three types, an "OK" status is decided here alone: the change is
                // either credited or skipped, and no later rule is tried.
                if (prevChange.strObjectType == "Datastore" || prevChange.strObjectType == VirtualObject_Folder ||
                    prevChange.strObjectType == VirtualObject_VMVFolder)
                {
                    if (ele.GetStringProperty(ELEntry.EL_STATUS) == "OK")
                    {
                        // Changes whose identifier starts with MOR_PATH_DELIMITER are passed over
                        // for "OK" events.
                        if (prevChange.strObjectGuid.StartsWith(MOR_PATH_DELIMITER))
                            continue;

                        string id;
                        try
                        {
                            // The id is the quoted text after "folder ": "folder 'Prod'" gives
                            // "Prod". Without a match the id is empty, so any change with a
                            // non-empty GetId() is passed over. An exception in this block is only
                            // logged, and the change is still credited.
                            id = Regex.Match(AD_Utils.UnescapeString(
                                ele.GetStringProperty(ELEntry.EL_DETAILSMSG)), "folder '([^']+)'").Groups[1].
                                         Value;
                            if (prevChange.GetId() != id)
                            {
                                Ellavan.Vma.Common.Logging.TraceHelper.TraceVerbose(String.Format(
                                    "New details for modified folder. Details '{0}' ChangeType '{1}' strObjectPath '{2}' strObjectGuid '{3}'",
                                    ele.GetStringProperty(ELEntry.EL_DETAILSMSG), prevChange.ctChangeType,
                                    prevChange.strObjectPath, prevChange.strObjectGuid));
                                continue;
                            }
                        }
                        catch (Exception e)
                        {
                            Ellavan.Vma.Common.Logging.TraceHelper.TraceDebug(String.Format(
                                "Monitoring Exception: Details '{0}' ChangeType '{1}' strObjectPath '{2}' strObjectGuid '{3}' exception {4}",
                                ele.GetStringProperty(ELEntry.EL_DETAILSMSG), prevChange.ctChangeType,
                                prevChange.strObjectPath, prevChange.strObjectGuid,
                                e.Message));
                        }

                        // Credited with the time taken from the details text, when one can be
                        // parsed.
                        SetWhoChangedChange(prevChange, ele, false, true);
                        found = true;
                        continue;
                    }

                    // Move events credit a change whose path equals the event's new parent.
                    if (ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_MOVE_OBJ ||
                        ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_VM_MOVE_TO_FOLDER)
                    {
                        if (prevChange.strObjectPath == ele.GetStringProperty(ELEntry.EL_NEWPARENT))
                        {
                            SetWhoChangedChange(prevChange, ele, false, false);
                            found = true;
                            continue;
                        }
                    }

                    // Modified-object events credit a change whose path equals the event's old
                    // value.
                    if (ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_MODIFIED_OBJ &&
                        prevChange.strObjectPath == ele.GetStringProperty(ELEntry.EL_OLDVALUE))
                    {
                        SetWhoChangedChange(prevChange, ele, false, false);
                        found = true;
                        continue;
                    }
                }

                // Generic name match: the last '/' segment of the change's identifier equals the
                // event's object name, for any event object type except VirtualObject_otherType.
                // It is tried for every change type.
                if (getObjectName(prevChange.strObjectGuid) == ele.GetStringProperty(ELEntry.EL_OBJNAME) &&
                    !VirtualObject_otherType.Equals(ele.GetStringProperty(ELEntry.EL_OBJTYPE)))
                {
                    SetWhoChangedChange(prevChange, ele, false, false);
                    found = true;
                    continue;
                }

                // Cluster-reconfigure events with keyword "Updated" credit a moved change whose
                // identifier contains the object name, or a modified VirtualObject_VMVHost change
                // whose PROP_CLUSTER detail has a new value containing it.
                if (ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_RECONFIGURED_CLUSTER &&
                    ele.GetStringProperty(ELEntry.EL_KEYWORD) == "Updated")
                {
                    var objName = ele.GetStringProperty(ELEntry.EL_OBJNAME);
                    if (string.IsNullOrEmpty(objName) == false)
                    {
                        if (prevChange.ctChangeType == ChangeType.MOVED_OBJECT && prevChange.strObjectGuid.Contains(objName))
                        {
                            found = true;
                            SetWhoChangedChange(prevChange, ele, false, false);
                            continue;
                        }
                        if (prevChange.ctChangeType == ChangeType.ctModify && prevChange.strObjectType == VirtualObject_VMVHost)
                        {
                            CRVMChangeDetails cd = prevChange.PropsTbl[PROP_CLUSTER] as CRVMChangeDetails;
                            if (cd != null && string.IsNullOrEmpty(cd.strNewVal) == false && cd.strNewVal.Contains(objName))
                            {
                                found = true;
                                SetWhoChangedChange(prevChange, ele, false, false);
                                continue;
                            }
                        }
                    }
                }

                // Cluster-reconfigure removals, keyed by KEYWORD_REMOVED or "Detached_LUN", credit
                // a removed change whose identifier contains the object name.
                if (ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_RECONFIGURED_CLUSTER)
                {
                    if (ele.GetStringProperty(ELEntry.EL_KEYWORD) == KEYWORD_REMOVED ||
                        ele.GetStringProperty(ELEntry.EL_KEYWORD) == "Detached_LUN")
                    {
                        var symLink = ele.GetStringProperty(ELEntry.EL_OBJNAME);
                        if (string.IsNullOrEmpty(symLink) == false && prevChange.ctChangeType == ChangeType.ctRemove &&
                            prevChange.strObjectGuid.Contains(symLink))
                        {
                            found = true;
                            SetWhoChangedChange(prevChange, ele, false, false);
                            continue;
                        }
                    }
                }

                // VI3_EVENT_TASK_VMOTION events credit an added change whose identifier contains
                // the event's datacenter. For "VirtualMachine" changes, they also credit one whose
                // first property matching PROP_REG_DETAIL has a new value containing it. When no
                // property matches, FirstOrDefault yields a default entry whose Value is null, so
                // cd is null.
                if (ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_VMOTION)
                {
                    var datacenter = ele.GetStringProperty(ELEntry.EL_DATACENTER);
                    if (string.IsNullOrEmpty(datacenter) == false && prevChange.ctChangeType == ChangeType.ctAdd)
                    {
                        if (prevChange.strObjectGuid.Contains(datacenter))
                        {
                            found = true;
                            SetWhoChangedChange(prevChange, ele, false, false);
                            continue;
                        }
                        if (prevChange.strObjectType == "VirtualMachine")
                        {
                            var cd = prevChange.PropsTbl.Cast<DictionaryEntry>().
                                        Where(i => Regex.IsMatch(i.Key as string, PROP_REG_DETAIL)).
                                        FirstOrDefault().Value as CRVMChangeDetails;
                            if (cd != null && cd.strNewVal != null && cd.strNewVal.Contains(datacenter))
                            {
                                found = true;
                                SetWhoChangedChange(prevChange, ele, false, false);
                                continue;
                            }
                        }
                    }
                }

                // Rename events credit a change whose parent equals the event's datacenter.
                if (ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_RENAMED ||
                    ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_RENAMED_VM)
                {
                    var datacenter = ele.GetStringProperty(ELEntry.EL_DATACENTER);
                    if (string.IsNullOrEmpty(datacenter) == false && CRVMChangeElemExtention.GetParent(prevChange).Equals(datacenter))
                    {
                        found = true;
                        SetWhoChangedChange(prevChange, ele, false, false);
                        continue;
                    }
                }

                // Remove-object events mirror the VI3_EVENT_TASK_VMOTION rule for removed changes,
                // checking the old value of the matching property instead of the new one.
                if (ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_REMOVE_OBJ)
                {
                    var datacenter = ele.GetStringProperty(ELEntry.EL_DATACENTER);
                    if (string.IsNullOrEmpty(datacenter) == false && prevChange.ctChangeType == ChangeType.ctRemove)
                    {
                        if (prevChange.strObjectGuid.Contains(datacenter))
                        {
                            found = true;
                            SetWhoChangedChange(prevChange, ele, false, false);
                            continue;
                        }
                        if (prevChange.strObjectType == "VirtualMachine")
                        {
                            var cd = prevChange.PropsTbl.Cast<DictionaryEntry>().
                                        Where(i => Regex.IsMatch(i.Key as string, PROP_REG_DETAIL)).
                                        FirstOrDefault().Value as CRVMChangeDetails;
                            if (cd != null && cd.strOldVal != null && cd.strOldVal.Contains(datacenter))
                            {
                                found = true;
                                SetWhoChangedChange(prevChange, ele, false, false);
                                continue;
                            }
                        }
                    }
                }

                // Create-VM events credit an added change whose identifier contains the event's
                // folder name.
                if (ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_CREATE_VM)
                {
                    var objectName = ele.GetStringProperty(ELEntry.EL_FOLDERNAME);
                    if (string.IsNullOrEmpty(objectName) == false && prevChange.ctChangeType == ChangeType.ctAdd &&
                        prevChange.strObjectGuid.Contains(objectName))
                    {
                        found = true;
                        SetWhoChangedChange(prevChange, ele, false, false);
                        continue;
                    }
                }

                // Remove-VM events credit a removed change whose identifier contains the host
                // name, or a modified VM change whose PROP_HOST detail has an old value containing
                // it.
                if (ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_REMOVE_VM)
                {
                    var hostName = ele.GetStringProperty(ELEntry.EL_HOST);
                    if (string.IsNullOrEmpty(hostName) == false)
                    {
                        if (prevChange.ctChangeType == ChangeType.ctRemove && prevChange.strObjectGuid.Contains(hostName))
                        {
                            found = true;
                            SetWhoChangedChange(prevChange, ele, false, false);
                            continue;
                        }
                        if (prevChange.strObjectType == VirtualObject_VM && prevChange.ctChangeType == ChangeType.ctModify)
                        {
                            CRVMChangeDetails cd = prevChange.PropsTbl[PROP_HOST] as CRVMChangeDetails;
                            if (cd != null && cd.strOldVal != null && cd.strOldVal.Contains(hostName))
                            {
                                found = true;
                                SetWhoChangedChange(prevChange, ele, false, false);
                                continue;
                            }
                        }
                    }
                }

                // Host changes match when their name equals the event's host, or when the event
                // has a dvPort value equal to the second-to-last backslash segment of the change's
                // identifier.
                if (prevChange.strObjectType == VirtualObject_Host || prevChange.strObjectType == VirtualObject_VMVHost)
                {
                    if (getObjectName(prevChange.strObjectGuid) == ele.GetStringProperty(ELEntry.EL_HOST))
                    {
                        SetWhoChangedChange(prevChange, ele, false, false);
                        found = true;
                        continue;
                    }

                    if (!string.IsNullOrEmpty(ele.GetStringProperty(ELEntry.EL_DVPORT)) &&
                        getFolderType(prevChange.strObjectGuid) == ele.GetStringProperty(ELEntry.EL_DVPORT))
                    {
                        SetWhoChangedChange(prevChange, ele, false, false);
                        found = true;
                        continue;
                    }
                }

                // From here on, exactly one branch of the else-if chain runs, each chosen by the
                // change type and a name taken from the event.
                if (prevChange.strObjectType == VirtualObject_VM &&
                    getObjectName(prevChange.strObjectGuid) == ele.GetStringProperty(ELEntry.EL_VMNAME))
                {
                    // Modified, moved or renamed VM changes simply gain this user.
                    if (prevChange.ctChangeType == ChangeType.ctModify ||
                        prevChange.ctChangeType == ChangeType.MOVED_OBJECT ||
                        prevChange.ctChangeType == ChangeType.RENAMED_OBJECT)
                    {
                        found = true;
                        SetWhoChangedChange(prevChange, ele, false, false);
                    }
                    else
                    {
                        // Other VM changes have their who table replaced by this user in three
                        // cases: they have no user yet, a removal is recorded earlier than the
                        // event, or an addition is recorded later than it. Example: an added VM
                        // recorded at 12:00 takes the user of an 11:00 event but not of a 13:00
                        // one. The change time stays at 12:00, since it only moves forward.
                        var eventDate = SnapshotHelper.ParseDateTime(AD_Utils.UnescapeString(ele.GetStringProperty(ELEntry.EL_EVENTDATETIME)));
                        if (prevChange.hWhoChanged.Count == 0 ||
                            (prevChange.ctChangeType == ChangeType.ctRemove && prevChange.when < eventDate ||
                             prevChange.ctChangeType == ChangeType.ctAdd && prevChange.when > eventDate))
                        {
                            found = true;
                            SetWhoChangedChange(prevChange, ele, true, false);
                        }
                    }
                }
                else if (prevChange.strObjectType == VirtualObject_Cluster &&
                    string.IsNullOrEmpty(ele.GetStringProperty(ELEntry.EL_VMNAME)) &&
                    getObjectName(prevChange.strObjectGuid) == ele.GetStringProperty(ELEntry.EL_CLUSTER))
                {
                    // Cluster changes are matched by name only for events that carry no VM name.
                    SetWhoChangedChange(prevChange, ele, false, false);
                    found = true;
                }
                else if (prevChange.strObjectType.EndsWith("Folder") &&
                    string.IsNullOrEmpty(ele.GetStringProperty(ELEntry.EL_CLUSTER)) &&
                    getObjectName(prevChange.strObjectGuid) == ele.GetStringProperty(ELEntry.EL_DATACENTER))
                {
                    // Any type ending in "Folder" matches the event's datacenter by name, for
                    // events that carry no cluster.
                    SetWhoChangedChange(prevChange, ele, false, false);
                    found = true;
                }
                else if (prevChange.strObjectType == VirtualObject_datacenter &&
                    string.IsNullOrEmpty(ele.GetStringProperty(ELEntry.EL_DATACENTER)) &&
                    getObjectName(prevChange.strObjectGuid) == ele.GetStringProperty(ELEntry.EL_FOLDERNAME))
                {
                    // VirtualObject_datacenter changes match the event's folder name, for events
                    // that carry no datacenter.
                    SetWhoChangedChange(prevChange, ele, false, false);
                    found = true;
                }
                else if (prevChange.strObjectType == VirtualObject_datastore &&
                    !string.IsNullOrEmpty(ele.GetStringProperty(ELEntry.EL_DATASTORE)) &&
                    prevChange.strObjectPath.EndsWith(ele.GetStringProperty(ELEntry.EL_DATASTORE)))
                {
                    // VirtualObject_datastore changes match when their path ends with the event's
                    // datastore value.
                    SetWhoChangedChange(prevChange, ele, false, false);
                    found = true;
                }
                else if (prevChange.strObjectType == "VirtualCenter" &&
                    !string.IsNullOrEmpty(ele.GetStringProperty(ELEntry.EL_VCENTER)) &&
                    prevChange.strObjectGuid.EndsWith(ele.GetStringProperty(ELEntry.EL_VCENTER)))
                {
                    // "VirtualCenter" changes match when their identifier ends with the event's
                    // vCenter value.
                    SetWhoChangedChange(prevChange, ele, false, false);
                    found = true;
                }
                else
                {
                    // Types not handled by the chain above fall through to these checks. The
                    // "VirtualDatacenter" rules form their own if/else-if, and the name match at
                    // its top has no continue, so the checks below it still run for that change.
                    if (prevChange.strObjectType == "VirtualDatacenter")
                    {
                        if (getObjectName(prevChange.strObjectGuid) == ele.GetStringProperty(ELEntry.EL_DETAILSNAME))
                        {
                            found = true;
                            SetWhoChangedChange(prevChange, ele, false, false);
                        }
                        else if (ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_RECONFIGURED_CLUSTER &&
                            ele.GetStringProperty(ELEntry.EL_KEYWORD) == "Branch")
                        {
                            // For "Branch" cluster reconfigures, the object name must equal both
                            // the change's parent and the second-to-last backslash segment of its
                            // identifier.
                            var objName = ele.GetStringProperty(ELEntry.EL_OBJNAME);
                            if (!string.IsNullOrEmpty(objName) && CRVMChangeElemExtention.GetParent(prevChange).Equals(objName))
                            {
                                string[] parts = prevChange.strObjectGuid.Split(new Char[] { '\\' });
                                if (parts.Length > 1 && parts[parts.Length - 2].Equals(objName))
                                {
                                    found = true;
                                    SetWhoChangedChange(prevChange, ele, false, false);
                                }
                            }
                        }
                        else if (ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_RENAMED ||
                                ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_RENAMED_VM)
                        {
                            // Rename events credit a datacenter change whose parent equals the
                            // event's folder name.
                            var objectName = ele.GetStringProperty(ELEntry.EL_FOLDERNAME);
                            if (!string.IsNullOrEmpty(objectName) && CRVMChangeElemExtention.GetParent(prevChange).Equals(objectName))
                            {
                                found = true;
                                SetWhoChangedChange(prevChange, ele, false, false);
                                continue;
                            }
                        }
                        else if (ele.GetStringProperty(ELEntry.EL_STATUS) == VI3_EVENT_TASK_CREATE_FIN ||
                                ele.GetStringProperty(ELEntry.EL_STATUS) == VI3_EVENT_TASK_CREATE_INT)
                        {
                            // Create-status events credit a datacenter change that has no parent.
                            if (string.IsNullOrEmpty(CRVMChangeElemExtention.GetParent(prevChange)))
                            {
                                found = true;
                                SetWhoChangedChange(prevChange, ele, false, false);
                                continue;
                            }
                        }
                    }

                    if (prevChange.strObjectType == VirtualObject_dvPort)
                    {
                        // dvPort changes match by the event's dv switch name.
                        var dvSwitch = ele.GetStringProperty(ELEntry.EL_DVSWITCH);
                        if (!string.IsNullOrEmpty(dvSwitch) && getObjectName(prevChange.strObjectGuid).Equals(dvSwitch))
                        {
                            found = true;
                            SetWhoChangedChange(prevChange, ele, false, false);
                            continue;
                        }
                    }

                    if (prevChange.strObjectType == VirtualObject_dvPortGroup)
                    {
                        // dvPortGroup changes match by the event's setting port-group name.
                        var portGroup = ele.GetStringProperty(ELEntry.EL_SETTINGDPGROUP);
                        if (!string.IsNullOrEmpty(portGroup) && getObjectName(prevChange.strObjectGuid).Equals(portGroup))
                        {
                            found = true;
                            SetWhoChangedChange(prevChange, ele, false, false);
                            continue;
                        }
                    }

                    if (prevChange.strObjectType == VirtualObject_VMVHost)
                    {
                        if (ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_RENAMED ||
                            ele.GetStringProperty(ELEntry.EL_EVENTTYPE) == VI3_EVENT_TASK_RENAMED_VM)
                        {
                            // VirtualObject_VMVHost changes reach this point after the host rule
                            // near the top has been tried. Rename events credit them when their
                            // identifier contains the event's datacenter.
                            var datacenter = ele.GetStringProperty(ELEntry.EL_DATACENTER);
                            if (!string.IsNullOrEmpty(datacenter) && prevChange.strObjectGuid.Contains(datacenter))
                            {
                                found = true;
                                SetWhoChangedChange(prevChange, ele, false, false);
                                continue;
                            }
                        }
                        var objName = getObjectName(prevChange.strObjectGuid);
                        // They also match when their name equals the event's network name or
                        // symlinked value.
                        if (ele.GetStringProperty(ELEntry.EL_NETWORKNAME) == objName ||
                            ele.GetStringProperty(ELEntry.EL_SYMLINKED) == objName)
                        {
                            found = true;
                            SetWhoChangedChange(prevChange, ele, false, false);
                            continue;
                        }
                    }

                    // Last rule: the event's details type equals the change type, and the event's
                    // details name equals the change's name.
                    if (prevChange.strObjectType == ele.GetStringProperty(ELEntry.EL_DETAILSTYPE))
                    {
                        var detailsName = ele.GetStringProperty(ELEntry.EL_DETAILSNAME);
                        if (!string.IsNullOrEmpty(detailsName) && getObjectName(prevChange.strObjectGuid).Equals(detailsName))
                        {
                            found = true;
                            SetWhoChangedChange(prevChange, ele, false, false);
                        }
                    }
                }
            }

            return found;
        }
        /// <summary>
        /// Credits the event's user on every modified VM change whose name equals the event's VM
        /// name; nothing is returned or counted.
        /// </summary>
        static void LoadWhoChangeVMWareSRM(CRVMChanges changes, ELEntry ele)
        {
            CRVMChangeElem prevChange = null;
            foreach (CRVMChangeElem change in changes.changes)
            {
                prevChange = change;
                if (prevChange.strObjectType != VirtualObject_VM)
                    continue;
                if (prevChange.ctChangeType == ChangeType.ctModify)
                {
                    if (getObjectName(prevChange.strObjectGuid) == ele.GetStringProperty(ELEntry.EL_VMNAME))
                    {
                        SetWhoChangedChange(prevChange, ele, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Credits the event's user on every added VM change whose name equals the event's VM name.
        /// </summary>
        static void LoadWhoChangeVMWareVC(CRVMChanges changes, ELEntry ele)
        {
            CRVMChangeElem prevChange = null;
            foreach (CRVMChangeElem change in changes.changes)
            {
                prevChange = change;
                if (prevChange.strObjectType != VirtualObject_VM)
                    continue;
                if (prevChange.ctChangeType == ChangeType.ctAdd)
                {
                    if (getObjectName(prevChange.strObjectGuid) == ele.GetStringProperty(ELEntry.EL_VMNAME))
                    {
                        SetWhoChangedChange(prevChange, ele, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Credits the event's user on every removed VM change whose name equals the event's VM
        /// name.
        /// </summary>
        static void LoadWhoChangeVMWareHost(CRVMChanges changes, ELEntry ele)
        {
            CRVMChangeElem prevChange = null;
            foreach (CRVMChangeElem change in changes.changes)
            {
                prevChange = change;
                if (prevChange.strObjectType != VirtualObject_VM)
                    continue;
                if (prevChange.ctChangeType == ChangeType.ctRemove)
                {
                    if (getObjectName(prevChange.strObjectGuid) == ele.GetStringProperty(ELEntry.EL_VMNAME))
                    {
                        SetWhoChangedChange(prevChange, ele, false, false);
                    }
                }
            }
        }
    }
}

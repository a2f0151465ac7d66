/*
 * Turns file-system audit events and service health notices into parameterised Windows event log
 * entries. SiemEventLog flattens each FsEvent into an EllaVanEventLogAuditInfo, then into a
 * fixed-order list of insertion strings, and writes it through one shared static EllaVanEventLog.
 * It is fed either by merging two time-ordered sequences or by a conveyer that takes one event at
 * a time. SystemHealthEventLog picks the parameters and entry type from a HealthEventType and
 * writes them to the "Health" source of an injected IEllaVanEventLog. Its overloads that take no
 * target name add a second, warning-level entry. CheckSource on each class registers the source
 * its writes go to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data.SqlTypes;

using SCOMLib;
using PrivaLio.DataBase;

using FSCRLib.DatabaseManagement.NG;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util;
using FSCRLib.Properties;

namespace FSCRLib.SCOM
{

    #region Event_logs

    /// <summary>
    /// Writes audit records for file-system changes and accesses. A single FsEvent can become zero,
    /// one or several event log entries.
    /// </summary>
    internal class SiemEventLog
    {
        /// <summary>
        /// Static, so every SiemEventLog instance writes through this one log object.
        /// </summary>
        private static EllaVanEventLog elog = new EllaVanEventLog();

        /// <summary>
        /// Registers the "Changes" source with the event source text from the string resources; the
        /// default reportedFrom of CreateOutput passes this same "Changes" name to WriteEvent.
        /// </summary>
        internal static void CheckSource()
        {
            elog.CheckSource("Changes", StrResources.FSASrvs_Event_Source);
        }


        #region Siem

        /// <summary>
        /// Merges the two sequences by When into one stream. Items from events go through
        /// WriteSingle and items from failedEvents go through WriteVisited. The merge keeps time
        /// order only if each input is already sorted by When.
        /// </summary>
        [Obsolete]
        public void WriteChangesToEventLog(IEnumerable<FsEvent> events
            , IEnumerable<FsEvent> failedEvents
            , string siemObject, string siemPartition, string reportedFrom)
        {
            IEnumerator<FsEvent> e1 = events.GetEnumerator();
            IEnumerator<FsEvent> e2 = failedEvents.GetEnumerator();

            bool moreEvents = e1.MoveNext();
            bool moreFailedEvents = e2.MoveNext();

            // Taken once, so every entry in this batch gets the same detection time, unlike the
            // conveyer, which reads the clock per message.
            DateTime utc_now = DateTime.Now.ToUniversalTime();
            string machineName = Funcs.MachineName;

            while (moreEvents || moreFailedEvents)
            {
                // With both sequences still open, the earlier When wins, and a tie goes to
                // failedEvents because of the strict less-than. Once one side runs out, the other
                // is drained. For example, events at 10:00 and 10:05 with a failed event at 10:05
                // are written in this order: 10:00, the failed 10:05, then the other 10:05.
                if (moreEvents && moreFailedEvents
                    ? e1.Current.When < Min(e2.Current)
                    : moreEvents)
                {
                    WriteSingle(siemObject, siemPartition, reportedFrom, utc_now, machineName, e1.Current);
                    moreEvents = e1.MoveNext();
                }
                else
                {
                    WriteVisited(siemObject, siemPartition, reportedFrom, utc_now, machineName, e2.Current);
                    moreFailedEvents = e2.MoveNext();
                }
            }
        }

        /// <summary>
        /// Returns only the When of the single event passed in; no minimum is taken over anything.
        /// </summary>
        private static DateTime Min(FsEvent val) {
            return (val).When; }

        /// <summary>
        /// Wraps this instance so that callers can push events one at a time through the
        /// IOutputConveyer interface.
        /// </summary>
        internal IOutputConveyer<FsEvent> CreateOutput(string siemObject, string siemPartition, string reportedFrom)
        { return new SiemOutputConveyer(this, siemObject, siemPartition, reportedFrom); }

        internal IOutputConveyer<FsEvent> CreateOutput(string siemObject, string siemPartition)
        { return CreateOutput(siemObject, siemPartition, "Changes"); }

        /// <summary>
        /// Holds the audit target settings from creation time and forwards each message to the
        /// enclosing SiemEventLog.
        /// </summary>
        private sealed class SiemOutputConveyer : IOutputConveyer<FsEvent>
        {
            public SiemOutputConveyer(SiemEventLog enclosure, string siemObject, string siemPartition, string reportedFrom)
            {
                this.enclosure = enclosure;
                this.siemObject = siemObject;
                this.siemPartition = siemPartition;
                this.reportedFrom = reportedFrom;
            }

            /// <summary>
            /// IsAccess selects the read-style record (WriteVisited) over the change record
            /// (WriteSingle). The detection time and machine name are read again for every message.
            /// </summary>
            public void Write(FsEvent msg)
            {
                if (msg.IsAccess)
                    this.enclosure.WriteVisited(this.siemObject, this.siemPartition, this.reportedFrom, DateTime.UtcNow, Funcs.MachineName, msg);
                else
                    this.enclosure.WriteSingle(this.siemObject, this.siemPartition, this.reportedFrom, DateTime.UtcNow, Funcs.MachineName, msg);
            }

            /// <summary>
            /// Nothing is buffered, because Write sends each event to the log at once, so there is
            /// nothing to flush.
            /// </summary>
            public void Flush()
            {
                
            }

            private string siemObject;
            private string siemPartition;
            private string reportedFrom;
            private SiemEventLog enclosure;
        }

        

        /// <summary>
        /// Writes exactly one Read entry per event. Details is not filled here, so the entry
        /// carries only the 11 fixed strings built by WriteEvent.
        /// </summary>
        private void WriteVisited(string siemObject, string siemPartition, string reportedFrom, DateTime utcNow, string machineName, FsEvent fsEvent)
        {
            EllaVanEventLogAuditInfo siemInfo = new EllaVanEventLogAuditInfo();

            siemInfo.ChangeType = EventLogChangeType.Read;     // Type of event
            siemInfo.ManagedObject = siemObject;               // Monitored object name
            siemInfo.TimeDetected = utcNow;                  // Time changes detected
            siemInfo.TimeChanged = fsEvent.When;     // Time changes occur
            siemInfo.WhoChanged = fsEvent.Who;       // Who changed some rights
            siemInfo.WhereChanged = siemPartition;             // Where changes occur
            siemInfo.WhereDetected = machineName;             // Where changes detected
            siemInfo.ObjectPath = fsEvent.ObjectPath;   // Object path (file, folder, etc.)
            siemInfo.ObjectType = fsEvent.ObjectType;   // Object type (file, folder, etc.)
            siemInfo.InternalObjectName = string.Empty;        // Internal object name

            // Success or failure comes only from IsSuccess, and the same rule is used in
            // WriteSingle.
            EventLogEntryType eventType = fsEvent.IsSuccess ? EventLogEntryType.SuccessAudit : EventLogEntryType.FailureAudit;
            WriteEvent(siemInfo, eventType, EllaVanEventCategory.User_Activity, reportedFrom);
        }

        /// <summary>
        /// Writes one entry per detail row. A Modify of a multi-valued property whose old and new
        /// values are both set becomes two entries. With no detail rows, a single placeholder entry
        /// is written.
        /// </summary>
        private void WriteSingle(string siemObject, string siemPartition, string reportedFrom, DateTime utcNow, string machineName, FsEvent fsEvent)
        {
            EllaVanEventLogAuditInfo siemInfo = new EllaVanEventLogAuditInfo();

            siemInfo.ManagedObject = siemObject;               // Monitored object name
            siemInfo.TimeDetected = utcNow;                  // Time changes detected
            siemInfo.TimeChanged = fsEvent.When;     // Time changes occur
            siemInfo.WhoChanged = fsEvent.Who;       // Who changed some rights
            siemInfo.WhereChanged = siemPartition;             // Where changes occur
            siemInfo.WhereDetected = machineName;             // Where changes detected
            siemInfo.ObjectPath = fsEvent.ObjectPath;   // Object path (file, folder, etc.)
            siemInfo.ObjectType = fsEvent.ObjectType;   // Object type (file, folder, etc.)
            siemInfo.InternalObjectName = string.Empty;        // Internal object name


            EventLogEntryType eventType = fsEvent.IsSuccess ? EventLogEntryType.SuccessAudit : EventLogEntryType.FailureAudit;

            // This value is the default for the first detail only. The multi-value branch below
            // overwrites siemInfo.ChangeType, and the loop never resets it.
            siemInfo.ChangeType = ChangeTypeCode(fsEvent.ChangeType);
            if (fsEvent.Details.Count > 0)
            {
                foreach (var detail in fsEvent.Details)
                {
                    bool oldv_empty = string.IsNullOrEmpty(detail.OldVal);
                    bool newv_empty = string.IsNullOrEmpty(detail.NewVal);

                    // The same siemInfo object is reused for every detail, so Details must be
                    // cleared or the rows would pile up. Positions are fixed: 0 property name, 1
                    // empty, 2 old value, 3 new value, 4 the event's From.
                    siemInfo.Details.Clear();
                    siemInfo.Details.Add(detail.PropName);
                    siemInfo.Details.Add(string.Empty);
                    siemInfo.Details.Add(oldv_empty? string.Empty : detail.OldVal);
                    siemInfo.Details.Add(newv_empty? string.Empty : detail.NewVal);
                    siemInfo.Details.Add(fsEvent.From);

                    // Only a successful Modify is split here; ModifyFailed and the other change
                    // types keep the mapped code.
                    if (fsEvent.ChangeType == ChangeType.Modify && detail.IsMulti)
                    {
                        if (!oldv_empty && !newv_empty)
                        {
                            // Example: old "A", new "B". The first entry is written as
                            // ModifiedRemoved with Details [name, "", "A", "", From]. The object
                            // is then changed to ModifiedAdded with [name, "", "", "B", From], and
                            // that version is written by the WriteEvent after this block.
                            siemInfo.ChangeType = EventLogChangeType.ModifiedRemoved;

                            var newValue = siemInfo.Details[3];
                            siemInfo.Details[3] = string.Empty;

                            WriteEvent(siemInfo, eventType, EllaVanEventCategory.User_Activity, reportedFrom);

                            siemInfo.ChangeType = EventLogChangeType.ModifiedAdded;
                            siemInfo.Details[2] = string.Empty;
                            siemInfo.Details[3] = newValue;
                        }
                        else
                        {
                            // Here at least one side is empty. An empty old value means a value
                            // was added, and that includes the case where both are empty. An empty
                            // new value means a value was removed.
                            if (oldv_empty) siemInfo.ChangeType = EventLogChangeType.ModifiedAdded;
                            else if (newv_empty) siemInfo.ChangeType = EventLogChangeType.ModifiedRemoved;
                            else siemInfo.ChangeType = EventLogChangeType.ModifiedRevertedBack;
                        }

                    }
                    
                    // Writes the row as it now stands, which in the split case is the second,
                    // "added" half.
                    WriteEvent(siemInfo, eventType, EllaVanEventCategory.User_Activity, reportedFrom);
                }
                
            }
            else
            {
                // Only four placeholder strings are added here; From is not appended, unlike the
                // per-detail rows.
                siemInfo.Details.Clear();
                siemInfo.Details.Add(TechnicalResources.STR_NO_DETAILS);
                siemInfo.Details.Add(string.Empty);
                siemInfo.Details.Add(TechnicalResources.STR_NO_DETAILS);
                siemInfo.Details.Add(TechnicalResources.STR_NO_DETAILS);

                WriteEvent(siemInfo, eventType, EllaVanEventCategory.User_Activity, reportedFrom);
            }
        } 

        /// <summary>
        /// Maps the file-system change kind to the event id code. Each Failed variant shares the
        /// code of its successful form, and success or failure is carried by the entry type
        /// instead. Rename and Move are reported as Modified, and Read as Unknown.
        /// </summary>
        private static EventLogChangeType ChangeTypeCode(ChangeType changeType)
        {
            switch (changeType)
            {
                case ChangeType.Add:
                case ChangeType.AddFailed:
                    return EventLogChangeType.Added;

                case ChangeType.Remove:
                case ChangeType.RemoveFailed:
                    return EventLogChangeType.Removed;

                case ChangeType.Modify:
                case ChangeType.ModifyFailed:
                case ChangeType.Rename:
                case ChangeType.Move:
                case ChangeType.RenameFailed:
                case ChangeType.MoveFailed:
                    return EventLogChangeType.Modified;

                case ChangeType.Read:
                case ChangeType.ReadFailed:
                    return EventLogChangeType.Unknown;
                case ChangeType.ModifiedAndRevertedBack:
                    return EventLogChangeType.ModifiedRevertedBack;

                default:
                    return EventLogChangeType.Unknown;
            }
        }
        
        /// <summary>
        /// Common Function for writing audit info to the event log
        /// </summary>
        public void WriteEvent(EllaVanEventLogAuditInfo siemInfo, System.Diagnostics.EventLogEntryType eventType, EllaVanEventCategory eventCategory, string partitionName)
        {
            // Capacity is set for the 11 fixed strings plus the detail strings, so the list does
            // not grow while it is filled.
            List<string> stringsList = new List<string>(11 + siemInfo.Details.Count);

            stringsList.Add(siemInfo.ManagedObject);
            // Each date adds two strings, which is why the fixed part is 11 long: 1 + 2 + 2 + 6.
            // The position of every string is what the event message format refers to, so the
            // order here must not change.
            WriteDateTimeValue(stringsList, siemInfo.TimeDetected);
            WriteDateTimeValue(stringsList, siemInfo.TimeChanged);
            stringsList.Add(siemInfo.WhoChanged);
            stringsList.Add(siemInfo.ObjectType);
            stringsList.Add(siemInfo.ObjectPath);
            stringsList.Add(siemInfo.WhereDetected);
            stringsList.Add(siemInfo.WhereChanged);
            stringsList.Add(siemInfo.InternalObjectName);

            // Detail strings always follow the fixed block, starting at position 11.
            if (siemInfo.Details.Count > 0)
                stringsList.InsertRange(stringsList.Count, siemInfo.Details);

            // The change type becomes the event id and the category becomes the numeric category.
            // partitionName is the source name given to the underlying log.
            elog.WriteEventWithParams(partitionName, (int)siemInfo.ChangeType, (int)eventCategory, eventType, stringsList.ToArray());
        }

        /// <summary>
        /// Always adds exactly two strings, even when formatting fails, so that the strings after a
        /// date keep their positions.
        /// </summary>
        private static void WriteDateTimeValue(List<string> parameters, DateTime value)
        {
            // DateTime.MinValue is swapped for one year after the SQL Server minimum date
            // (1753-01-01), which gives 1754-01-01. That keeps the local-time conversion below
            // clear of the bottom of the DateTime range.
            if (value == DateTime.MinValue)
                value = SqlDateTime.MinValue.Value.AddYears(1);

            // The first string is converted to local time and formatted with the current culture's
            // default pattern.
            parameters.Add(value.ToLocalTime().ToString());

            // The second string uses the value as passed in, not converted to local time. If the
            // custom format throws, an empty string takes its place.
            try
            {
                parameters.Add(value.ToString(@"yyyy-MM-dd HH\:mm\:ss.fracsec"));
            }
            catch
            {
                parameters.Add(string.Empty);
            }
            
        }

        #endregion

    }
    #endregion

    #region Error_Event_Log

    /// <summary>
    /// Collection of methods for writing events about FSA Service state to the health event log
    /// </summary>
    public class SystemHealthEventLog
    {
        #region Constants and readonly fields

        internal const string SystemHealthLogName = "Ellavan Auditor";
        internal const string FsaHealthSourceName = "File Servers Audit Service";

        /// <summary>
        /// Category number sent with every health entry written by this class.
        /// </summary>
        private const int HealthEventCategory = 2;

        /// <summary>
        /// Injected, so the destination log can be swapped, unlike the static log used by
        /// SiemEventLog.
        /// </summary>
        private IEllaVanEventLog eventLog;

        #endregion

        #region Constructors

        internal SystemHealthEventLog(IEllaVanEventLog eventLog)
        {
            this.eventLog = eventLog;
        }

        /// <summary>
        /// Registers the "Health" source, the name that every WriteEvent overload here writes to.
        /// </summary>
        internal void CheckSource()
        {
            this.eventLog.CheckSource("Health", StrResources.FSASrvs_Event_Source2);
        }
        #endregion

        /// <summary>
        /// Builds the insertion strings for the given kind, then picks the entry type. The numeric
        /// value of the kind is used as the event id. Kinds not listed in the first switch are
        /// written with no parameters.
        /// </summary>
        internal void WriteEvent(HealthEventType type, GeneralCategoryEventInfo2 eventInfo)
        {
            System.Int32 eventId = (Int32)type; // just in case
            List<string> parameters = new List<string>();
            switch (type)
            {
                case HealthEventType.Start:
                case HealthEventType.Finish:
                    parameters.Add(eventInfo.ManagedObject);
                    break;

                case HealthEventType.FinishWarning:
                case HealthEventType.FinishError:
                    parameters.Add(eventInfo.ManagedObject);
                    parameters.Add(eventInfo.ErrorMessageText);
                    break;

                case HealthEventType.Warning:
                case HealthEventType.Error:
                    parameters.Add(eventInfo.ManagedObject);
                    parameters.Add(eventInfo.ErrorLocation);
                    parameters.Add(eventInfo.ErrorMessageText);
                    break;

                case HealthEventType.WarningWoTarget:
                case HealthEventType.ErrorWoTarget:
                    parameters.Add(eventInfo.ManagedObject);
                    parameters.Add(eventInfo.ErrorMessageText);
                    break;

                // Late entries also carry the time the error was recorded, converted to local
                // time, placed before the location and message.
                case HealthEventType.LateError:
                case HealthEventType.LateWarning:
                    {
                        parameters.Add(eventInfo.ManagedObject);
                        DateTime localTime = eventInfo.TimeReceived;

                        parameters.Add(localTime.ToLocalTime().ToString());
                        parameters.Add(eventInfo.ErrorLocation);
                        parameters.Add(eventInfo.ErrorMessageText);
                        break;
                    }

                // Only the message text is sent, so ManagedObject is not used for this kind.
                case HealthEventType.LoggingError:
                    parameters.Add(eventInfo.ErrorMessageText);
                    break;
            }

            // Start, Finish and any kind not named below stay Information. LoggingError is
            // reported as a Warning.
            EventLogEntryType eventType = EventLogEntryType.Information;
            switch (type)
            {
                case HealthEventType.LateError:
                case HealthEventType.Error:
                case HealthEventType.ErrorWoTarget:
                case HealthEventType.FinishError:
                    eventType = EventLogEntryType.Error;
                    break;

                case HealthEventType.LateWarning:
                case HealthEventType.Warning:
                case HealthEventType.WarningWoTarget:
                case HealthEventType.LoggingError:
                case HealthEventType.FinishWarning:
                    eventType = EventLogEntryType.Warning;
                    break;
            }

            this.eventLog.WriteEventWithParams(
                "Health",
                eventId,
                HealthEventCategory,
                eventType,
                parameters.ToArray());
        }


        /// <summary>
        /// Writes caller-built parameters under an explicit id and entry type. The list is copied
        /// into an array because WriteEventWithParams takes one.
        /// </summary>
        internal void WriteEvent(int eventId, EventLogEntryType eventType, IList<string> parameters) {
            this.eventLog.WriteEventWithParams(
                "Health",
                eventId,
                HealthEventCategory,
                eventType, 
                new List<string>(parameters).ToArray());
        }

        #region Start/finish messages

        /// <summary>
        /// Wraps the target display name together with Resources.StrFsas, which is passed as the
        /// constructor's second and third arguments.
        /// </summary>
        private static GeneralCategoryEventInfo2 constructEventInfoTarget(string targetDisplayName)
        {
            return new GeneralCategoryEventInfo2(targetDisplayName, Resources.StrFsas, Resources.StrFsas);
        }

        /// <summary>
        /// Write start event
        /// </summary>
        public void WriteStart()
        {
            // Overloads that have no target name report under StrFsas and then write a
            // LoggingError warning. That warning carries the generic display-name-not-found text
            // here, or the formatted text with the id in the Guid overload.
            WriteEvent(HealthEventType.Start, constructEventInfoTarget(Resources.StrFsas));

            WriteErrorMoIdNotFound(Resources.MoDisplayNameNotFound2);
        }

        /// <summary>
        /// Write start event
        /// </summary>
        /// <param name="moId">Id of Target Object</param>
        public void WriteStart(Guid moId)
        {
            WriteEvent(HealthEventType.Start, constructEventInfoTarget(Resources.StrFsas));

            WriteErrorMoIdNotFound(moId);
        }

        /// <summary>
        /// Write start event
        /// </summary>
        /// <param name="moName">Name of Target Object</param>
        public void WriteStart(string moName)
        {
            // With a target name given, only the Start entry is written.
            WriteEvent(HealthEventType.Start, constructEventInfoTarget(moName));
        }

        /// <summary>
        /// Write finish event
        /// </summary>
        public void WriteFinish(HealthEventType het)
        {
            // The kind passed in decides whether the finish is Information, Warning or Error. The
            // follow-up warning works as in WriteStart.
            WriteEvent(het, constructEventInfoTarget(Resources.StrFsas));
            WriteErrorMoIdNotFound(Resources.MoDisplayNameNotFound2);
        }

        /// <summary>
        /// Write finish event
        /// </summary>
        /// <param name="moId">Id of Target Object</param>
        public void WriteFinish(HealthEventType het, Guid moId)
        {
            WriteEvent(het, constructEventInfoTarget(Resources.StrFsas));
            WriteErrorMoIdNotFound(moId);
        }

        /// <summary>
        /// Write finish event
        /// </summary>
        /// <param name="moName">Name of Target Object</param>
        public void WriteFinish(HealthEventType het, string moName)
        {
            WriteEvent(het, constructEventInfoTarget(moName));
        }

        #endregion

        /// <summary>
        /// Write regular error event
        /// </summary>
        public void WriteError(string moName, Error err, DateTime startTime)
        {
            // Errors from before the session start time are written as late entries that include
            // their own time. For example, a start at 12:00 and an error at 11:58 gives LateError,
            // while an error at 12:00 exactly gives a regular Error.
            if (err.Time >= startTime)
            {
                WriteErrorMoName(moName, err);
            }

            else
            {
                WriteLateError(moName, err);
            }
        }

        /// <summary>
        /// Write error with target Id
        /// </summary>
        public void WriteError(Guid moId, Error err)
        {
            // The error is reported under StrFsas, and the id comes in the follow-up not-found
            // warning.
            WriteErrorMoName(Resources.StrFsas, err);
            WriteErrorMoIdNotFound(moId);
        }

        /// <summary>
        /// Write error
        /// </summary>
        public void WriteError(Error err)
        {
            WriteErrorWoMoName(Resources.StrFsas, err);
            WriteErrorMoIdNotFound(Resources.MoDisplayNameNotFound2);
        }

        /// <summary>
        /// Write error (not target-related) with target name
        /// </summary>
        public void WriteErrorWoTarget(string moName, Error err)
        {
            WriteErrorWoMoName(moName, err);
        }

        /// <summary>
        /// Write error (not target-related) with target Id
        /// </summary>
        public void WriteErrorWoTarget(Guid moId, Error err)
        {
            WriteErrorWoMoName(Resources.StrFsas, err);
            WriteErrorMoIdNotFound(moId);
        }




        /// <summary>
        /// Produces the WoTarget kinds, which send the target name and message text but no error
        /// location.
        /// </summary>
        private void WriteErrorWoMoName(string moName, Error err)
        {
            GeneralCategoryEventInfo2 eventInfo = constructEventInfoTarget(moName);
            eventInfo.ErrorMessageText = err.Text;

            HealthEventType het = HealthEventType.ErrorWoTarget;
            // Only Warning severity lowers the kind; any other severity is written as an error.
            if (err.Severity == FSCRLib.ServerSessions.SeverityLevel.Warning) {
                het = HealthEventType.WarningWoTarget; }

            WriteEvent(het, eventInfo);
        }

        /// <summary>
        /// Error location is taken from err.ServerName.
        /// </summary>
        private void WriteErrorMoName(string moName, Error err)
        {
            GeneralCategoryEventInfo2 infEvent = constructEventInfoTarget(moName);
            infEvent.ErrorMessageText = err.Text;
            infEvent.ErrorLocation = err.ServerName;

            HealthEventType het = HealthEventType.Error;
            if (err.Severity == SeverityLevel.Warning)
            { het = HealthEventType.Warning; }

            WriteEvent(het, infEvent);
        }


        /// <summary>
        /// Same as the regular error, but with err.Time copied into TimeReceived for the late
        /// entry's time parameter.
        /// </summary>
        private void WriteLateError(string moName, Error err)
        {
            GeneralCategoryEventInfo2 errInfo = constructEventInfoTarget(moName);
            errInfo.ErrorMessageText = err.Text;
            errInfo.ErrorLocation = err.ServerName;
            errInfo.TimeReceived = err.Time;

            HealthEventType het = HealthEventType.LateError;
            if (err.Severity == FSCRLib.ServerSessions.SeverityLevel.Warning) {
                het = HealthEventType.LateWarning; }

            WriteEvent(het, errInfo);
        }


        /// <summary>
        /// The target name is left empty because the LoggingError kind sends only the message text.
        /// </summary>
        private void WriteErrorMoIdNotFound(string moDisplayName)
        {
            GeneralCategoryEventInfo2 infEvent = constructEventInfoTarget(string.Empty);
            infEvent.ErrorMessageText = moDisplayName;

            WriteEvent(HealthEventType.LoggingError, infEvent);
        }

        /// <summary>
        /// Puts the id into the MoDisplayNameNotFound format with Funcs.CurrentCultureFormatter.
        /// </summary>
        private void WriteErrorMoIdNotFound(Guid moId)
        {
            GeneralCategoryEventInfo2 infEvent = constructEventInfoTarget(string.Empty);
            infEvent.ErrorMessageText = Funcs.CurrentCultureFormatter(Resources.MoDisplayNameNotFound, moId.ToString());

            WriteEvent(HealthEventType.LoggingError, infEvent);
        }
    }

    #endregion

}

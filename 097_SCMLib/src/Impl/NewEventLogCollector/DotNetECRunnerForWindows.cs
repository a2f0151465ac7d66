/*
 * Collects Windows event log data from one server in parallel, with one worker thread per log
 * filter built from the audit configuration. EventCollect gives every filter the requested time
 * window and starts a background thread for each filter. Each thread runs EventCollectInternal
 * with its own EventReader over that single filter and merges the returned EventLogFile objects
 * into a shared list under a lock. Access failures from the readers are grouped by exception
 * message in a shared dictionary. After all threads have joined, each message becomes one error,
 * unless a lazily run firewall check returns true. Cancellation is checked only after the join, so
 * a cancelled run throws instead of returning partial results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Net;
using System.Threading;
using Ellavan.WSA.Common;
using SCMLib.DataCollectors.EventLog;
using SCMLib.Impersonation;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using SCMLib.TaskInfo.Version3;
using Ellavan.WSA;

namespace SCMLib.Impl.NewEventLogCollector
{
    internal class DotNetECRunnerForWindows
    {
        /// <summary>
        /// Supplies the Audit settings from which the filters are built.
        /// </summary>
        private readonly Configuration configuration;

        /// <summary>
        /// Passed through unchanged to every EventReader.
        /// </summary>
        private readonly bool isBatchFileCreated;

        private readonly string server;

        /// <summary>
        /// Null when the constructor received no credential; otherwise it carries a domain, either
        /// the one given or one split out of the user name.
        /// </summary>
        private readonly NetworkCredential credential;

        /// <summary>
        /// Its Parent is what the join waits on; the token itself is checked after the join and is
        /// passed to the readers.
        /// </summary>
        private readonly INestedCancellationToken cancellationToken;

        private readonly int collectIntervalMaxDays;

        private readonly bool isServiceAccount;

        public DotNetECRunnerForWindows(string server, Configuration config, bool isBatchFileCreated, NetworkCredential netCredential, INestedCancellationToken cancellationToken, int collectIntervalMaxDays = 25)
        {
            this.server = server;
            this.configuration = config;
            this.isBatchFileCreated = isBatchFileCreated;
            this.cancellationToken = cancellationToken;
            this.collectIntervalMaxDays = collectIntervalMaxDays;
            // Computed from the credential as passed, before any domain splitting, and later
            // handed to the firewall rule check.
            this.isServiceAccount = ImpersonateHelper.IsServiceAccount(netCredential);
            if (netCredential != null)
            {
                // A credential with an empty Domain is rebuilt by SplitDomain from its user name
                // and password; a credential that has a Domain is kept as is.
                this.credential = (string.IsNullOrEmpty(netCredential.Domain) ? ImpersonateHelper.SplitDomain(netCredential.UserName, netCredential.Password) : netCredential);
            }
        }

        public ICollection<EventLogFile> EventCollect(TimeInterval timeInterval, IDictionary<string, LastEventInfo> lastEventInfos, string eventLogInfoFilePathOnCenter, IErrorListener errorListener)
        {
            List<EventLogFile> eventLogFiles = new List<EventLogFile>();
            // Filters come from EventFilterHelper, one per event log, each with the event IDs to
            // keep.
            EventFilter[] eventFilters = EventFilterHelper.GetEventFilters(this.configuration.Audit);
            // DateTime.MinValue as Start marks a collection with no lower bound, which
            // EventCollectInternal also treats as a first run and answers with the log's initial
            // position instead of events.
            if (timeInterval.Start != DateTime.MinValue)
            {
                Tracer.TraceFormatInfo("Events from {0} to {1}.", new object[]
                {
                    timeInterval.Start.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss zzz", System.Globalization.CultureInfo.InvariantCulture),
                    timeInterval.End.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss zzz", System.Globalization.CultureInfo.InvariantCulture)
                });
            }
            else
            {
                Tracer.TraceFormatInfo("Events from [the beginning of log] to [now].", new object[0]);
            }
            EventFilter[] array = eventFilters;
            // Every filter gets the same window; FilterOut treats Start as exclusive and End as
            // inclusive.
            for (int i = 0; i < array.Length; i++)
            {
                EventFilter eventFilter = array[i];
                eventFilter.FromTimeBorder = timeInterval.Start;
                eventFilter.ToTimeBorder = timeInterval.End;
            }
            // Maps an exception message to the names of the logs that failed with it; keys compare
            // case-insensitively, so messages that differ only in case share one entry.
            Dictionary<string, List<string>> cause = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // The firewall check runs at most once, and only if GetErrorItems finds grouped
            // failures, since it reads Value after testing the count; a FirewallCheckException
            // yields false, so the grouped errors are still reported.
            Lazy<bool> ignoreFirewallChecking = new Lazy<bool>(delegate
            {
                bool result;
                try
                {
                    bool ignoreFirewallCheckEC = FirewallRuleChecker.CheckDefaultEventLogRules(this.server, this.isServiceAccount);
                    Tracer.TraceInfo(Tracer.Level.Level50, string.Format("Ignore Firewall checking for DotNetEC (EventReaderSession): ignoreFirewallCheckEC={0}", ignoreFirewallCheckEC));
                    result = ignoreFirewallCheckEC;
                }
                catch (FirewallCheckException exc)
                {
                    Tracer.TraceInfo(Tracer.Level.Level50, "DotNetEC: Could not determine state of Firewall:" + exc.ToString());
                    result = false;
                }
                return result;
            });
            List<Thread> threads = new List<Thread>();
            foreach (EventFilter eventFilter2 in eventFilters)
            {
                // Read on the calling thread because the source id is thread-local; the worker
                // copies it into its own slot so its trace lines keep the caller's source.
                string threadLocalSourceIdagent = Tracer.ThreadLocalSourceId;
                // Each iteration of foreach has its own eventFilter2, so every thread works on its
                // own filter.
                Thread thread = new Thread(delegate ()
                {
                    try
                    {
                        Tracer.ThreadLocalSourceId = threadLocalSourceIdagent;

                        // Wrapping the filter in a one-element array makes EventCollectInternal
                        // open a separate EventReader for this log alone.
                        var filter = new[] { eventFilter2 };
                        var dictionary = lastEventInfos;
                        var eventLogInfoFilePathOnCenterValue = eventLogInfoFilePathOnCenter;
                        var listener = errorListener;

                        ICollection<EventLogFile> collection = this.EventCollectInternal(
                            filter,
                            dictionary,
                            eventLogInfoFilePathOnCenterValue,
                            listener,
                            (log, ex) =>
                            {
                                // Invoked for log access failures; every failure is traced,
                                // including those for the two logs excluded below.
                                Tracer.TraceFormatInfo(SCMLib.Properties.Resources.EventlogCollectionError, new object[]
                                {
                                    log,
                                    ex.GetType().FullName + ": " + ex.Message
                                });

                                // Failures on these two logs are traced but never reach the
                                // grouped error report.
                                if ("ForwardedEvents".Equals(log) ||
                                    "Microsoft-Windows-Windows Firewall With Advanced Security/Firewall".Equals(log))
                                {
                                    return;
                                }

                                var errorsDic = cause;
                                // Several workers may report at once, so the dictionary and its
                                // lists are only touched under its lock. Example: "Application"
                                // and "System" both failing with "Access is denied." leave one key
                                // holding both names, later reported as a single error.
                                lock (errorsDic)
                                {
                                    if (errorsDic.ContainsKey(ex.Message))
                                        errorsDic[ex.Message].Add(log);
                                    else
                                        errorsDic[ex.Message] = new List<string> { log };
                                }
                            }
                        );

                        object obj = eventLogFiles;
                        // Locks the result list because all workers append to it concurrently.
                        lock (obj)
                        {
                            eventLogFiles.AddRange(collection);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation inside a worker is only traced here; the caller learns of
                        // it from the token check after the join.
                        Tracer.TraceInfo("Could not get filtered events from event log " + eventFilter2.EventLogFileName + ".");
                    }
                    catch (ThreadAbortException ex3)
                    {
                        Tracer.TraceInfo(string.Format("Could not get filtered events from event log {0}. Reason: {1}.", eventFilter2.EventLogFileName, ex3.ExceptionState));
                    }
                    catch (Exception ex4)
                    {
                        // Any other failure of a whole log is traced with the full exception and
                        // reported to the listener with just its message.
                        Tracer.TraceFormatInfo(SCMLib.Properties.Resources.EventlogCollectionError, new object[]
                        {
                            eventFilter2.EventLogName,
                            ex4
                        });
                        errorListener.Add(new Error(SeverityLevel.Error, this.server, SCMLib.Properties.Resources.EventlogCollectionError.Formatter(new object[]
                        {
                            eventFilter2.EventLogName,
                            ex4.Message
                        })));
                    }
                })
                {
                    // Background threads do not keep the process alive if it exits while they are
                    // still running.
                    IsBackground = true
                };
                threads.Add(thread);
                thread.Start();
            }
            try
            {
                // Waits for every worker while observing the parent token; the own token is
                // checked right after, so a cancelled collection throws rather than returning
                // partial data.
                ThreadHelper.JoinAll(threads, this.cancellationToken.Parent);
                this.cancellationToken.ThrowIfCancellationRequested();
            }
            catch (ThreadAbortException)
            {
                // If the coordinating thread is aborted, the workers are aborted too, given up to
                // 20 seconds, and the abort is rethrown.
                ThreadHelper.AbortAll(threads, string.Format("Interrupted from thread#{0}", Thread.CurrentThread.ManagedThreadId), TimeSpan.FromSeconds(20.0));
                throw;
            }
            // GetErrorItems is an iterator, so its body first runs inside the loop below, after
            // all workers have joined and stopped writing to cause.
            IEnumerable<SCMLib.ServerSessions.Error> errors = GetErrorItems(cause, ignoreFirewallChecking);
            using (IEnumerator<SCMLib.ServerSessions.Error> enumerator2 = errors.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    SCMLib.ServerSessions.Error item = enumerator2.Current;
                    errorListener.Add(item);
                }
                // The list is returned only after the grouped errors have been handed to the
                // listener.
                return eventLogFiles;
            }
        }

        /// <summary>
        /// Reads each filter in turn through one EventReader, which is disposed when all filters
        /// are done. For each filter, TryGetEventLogInfo fetches the log information and newest
        /// record, and a false result skips that log. The filter's FromTimeBorder then chooses
        /// between the initial position and a filtered read. Cancellation and thread aborts escape
        /// to the caller; any other failure is reported for that log, and the loop continues with
        /// the next filter.
        /// </summary>
        private ICollection<EventLogFile> EventCollectInternal(EventFilter[] filters, IDictionary<string, LastEventInfo> lastEventLogInfos, string eventLogInfoFilePathOnCenter, IErrorListener errorListener, Action<string, Exception> makeCause)
        {
            List<EventLogFile> eventLogFiles = new List<EventLogFile>();

            using (EventReader eventReader = new EventReader(this.server, eventLogInfoFilePathOnCenter, this.credential, this.isBatchFileCreated, errorListener))
            {
                foreach (EventFilter filter in filters)
                {
                    EventLogInformation eventLogInfo;
                    EventRecord firstEvent = null;

                    // makeCause is handed over as the reader's callback for access failures, which
                    // is how grouped causes reach EventCollect.
                    bool ok = eventReader.TryGetEventLogInfo(
                        logPath: filter.EventLogName,
                        pathType: PathType.LogName,
                        processLogAccessException: makeCause,
                        logInfo: out eventLogInfo,
                        newestRecord: out firstEvent);

                    if (!ok) continue;

                    try
                    {
                        EventLogFile eventLogFile = null;

                        // MinValue means there is no earlier position to resume from, so only the
                        // starting position of the log is taken.
                        if (filter.FromTimeBorder == DateTime.MinValue)
                        {
                            eventLogFile = eventReader.GetEventLogInitialPosition(
                                logPath: filter.EventLogName,
                                pathType: PathType.LogName);
                        }
                        else if (IsItPossibleToQueryEventByBookmark(filter.EventLogName, lastEventLogInfos, eventLogInfo, firstEvent))
                        {
                            string fileName;
                            // When the export fails the filtered events are read directly; when it
                            // succeeds the exported file is read locally.
                            if (!eventReader.TryExportEventLogFiltred(filter, out fileName))
                            {
                                eventLogFile = eventReader.GetEventLogFiltred(filter, this.cancellationToken);
                            }
                            else
                            {
                                eventLogFile = eventReader.GetLocalEventLog(fileName, filter.EventLogName, this.cancellationToken);

                                if (eventLogFile != null)
                                {
                                    // Indexes lastEventLogInfos by log name, so a missing entry
                                    // throws KeyNotFoundException, which the general catch reports
                                    // for this log.
                                    DateTime fromTimeGap = SCMLib.EventLogManagement.EventLogPosition.ConvertTime(lastEventLogInfos[filter.EventLogName].LastTW);
                                    DateTime toTimeGap = eventLogFile.FirstEventTime;
                                    TimeSpan gap = toTimeGap - fromTimeGap;
                                    // A gap of more than one minute between the last collected
                                    // event and the first new one is reported as an error.
                                    // Example: last event at 10:00 and first new event at 10:05
                                    // gives Hours = (0) minutes = (5). The text uses the Hours and
                                    // Minutes components, so whole days do not appear.
                                    if (gap > TimeSpan.FromMinutes(1))
                                    {
                                        string message = filter.EventLogName + " have big gap from last collected event (" + fromTimeGap.ToString() + ") to event (" + toTimeGap.ToString() + ") " + string.Format("Hours = ({0}) minutes = ({1})", gap.Hours, gap.Minutes);

                                        errorListener.Add(new Error(SeverityLevel.Error, this.server, message));
                                        Tracer.TraceInfo(message);
                                    }
                                }
                            }
                        }
                        else
                        {
                            eventLogFile = eventReader.GetEventLogFiltred(filter, this.cancellationToken);
                        }

                        if (eventLogFile != null)
                        {
                            eventLogFiles.Add(eventLogFile);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Rethrown unchanged, so the worker in EventCollect handles cancellation
                        // and aborts instead of their being reported as log errors.
                        throw;
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        errorListener.Add(new Error(SeverityLevel.Error, this.server, SCMLib.Properties.Resources.EventlogCollectionError.Formatter(new object[]
                        {
                            filter.EventLogName,
                            ex.Message
                        })));

                        Tracer.TraceInfo(string.Format("Could not get filtered events from event log {0} of server {1}. Reason: {2}.", filter.EventLogName, this.server, ex));
                    }
                    finally
                    {
                        // The newest record from TryGetEventLogInfo is disposed whether reading
                        // succeeded or not; the null check covers a lookup that gave no record.
                        firstEvent?.Dispose();
                    }
                }
            }

            return eventLogFiles;

        }

        private bool IsItPossibleToQueryEventByBookmark(string eventLogName, IDictionary<string, LastEventInfo> lastEventLogInfos, EventLogInformation info, EventRecord firstEvent)
        {
            return false;
        }

        /// <summary>
        /// Produces one error per distinct message, listing every log that failed with it, and
        /// nothing when no failures were recorded or the firewall check returns true. Example: the
        /// key "Access is denied." with ["Application", "System"] becomes EventlogCollectionError
        /// formatted with "Application, System" and "Access is denied.: " followed by
        /// FirewallRulesWarning.
        /// </summary>
        private IEnumerable<SCMLib.ServerSessions.Error> GetErrorItems(Dictionary<string, List<string>> causeLogs, Lazy<bool> ignoreFirewallChecking)
        {
            if (causeLogs.Count == 0 || ignoreFirewallChecking.Value)
                yield break;

            foreach (var kvp in causeLogs)
            {
                string message = string.Join(", ", kvp.Value);
                string text = kvp.Key + ": " + SCMLib.Properties.Resources.FirewallRulesWarning;
                string msg = SCMLib.Properties.Resources.EventlogCollectionError.Formatter(new object[]
                {
                    message,
                    text
                });

                yield return new Error(SeverityLevel.Error, this.server, msg);
            }
        }
    }
}

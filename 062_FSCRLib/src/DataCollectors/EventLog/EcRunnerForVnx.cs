/*
 * Collects Security log events from a VNX server through the event collector tasks of the base
 * class, and reads archived logs when the live log no longer holds the last position. EventCollect
 * checks the stored position against the live log. If the position is found, or on a first run, it
 * collects only from the live log. If it is not found, it collects the whole live log and then the
 * archives newer than the stored time, converting them to evtx first when VnxLogGrabber3 says so.
 * It then warns if even the earliest archive misses that position. In every case archives older
 * than the retention date are deleted last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using EventCollectorLib;
using FSCRLib.EventLogManagement;
using FSCRLib.NetAppFunctions;
using FSCRLib.Properties;
using FSCRLib.ServerSessions;

namespace FSCRLib.DataCollectors.EventLog
{
    internal class EcRunnerForVnx : EcRunner
    {
        public new const string VnxLogName = @"Security";

        private string vnxTempPath;

        public EcRunnerForVnx(string computerTempPath, string physicalFilePath, string vnxTempPath)
            : base(computerTempPath, physicalFilePath)
        {
            this.vnxTempPath = vnxTempPath;
        }

        public override ICollection<EventLogFile> EventCollect(ICollection<LastEventInfo> states, string savePath, IErrorListener errorListener)
        {
            if (states == null)
            {
                throw new ArgumentNullException(@"states");
            }
            // Only the first state is used; an empty collection starts a first collection of the
            // Security log.
            var lastEventInfo = states.Count > 0
                                    ? new List<LastEventInfo>(states)[0]
                                    : LastEventInfo.GetInitialEventInfo(@"Security", serverName);
            List<string> evtLogsToRead;
            

            var result = new List<EventLogFile>();
            List<string> archivesList;

            // Cleared when the retention check fails; the archive branch below runs only then.
            var needCollectSecurityLog = true;

            if (lastEventInfo.IsFirst)
            {
                Tracer.TraceFormatInfo(@"Before processing `{0}` first collect", serverName);
            }
            else
            {
                Tracer.TraceFormatInfo(@"Before processing `{0}`. Last RN {1}, last TW {2}", serverName, lastEventInfo.Position.RecordNumber, lastEventInfo.Position.TimeWritten);
            }

            ICollection<ITaskConfig> taskConfigs;
            // A first run skips the position search, since there is nothing to find.
            if (lastEventInfo.IsFirst || VnxLogGrabber3.FindLastPositionInLog(serverName, lastEventInfo.Position))
            {
                if (!lastEventInfo.IsFirst)
                {
                    Tracer.TraceFormatInfo(@"Retention check pass. Correct position was found. `{0}`", serverName);
                }
                // Resumes from the stored position, with SeekLastFirstRun set.
                taskConfigs = GenerateTaskConfigList(lastEventInfo, savePath, true);
            }
            else
            {
                Tracer.TraceFormatInfo(@"Retention check fail. Correct position wasn't found. Working with archived Security logs. `{0}`", serverName);
                // The live log is read with an initial position, so it is collected from its
                // start.
                taskConfigs = GenerateTaskConfigList(LastEventInfo.GetInitialEventInfo(@"Security", serverName), savePath, false);
                needCollectSecurityLog = false;
            }
            result.AddRange(this.RunEcAndProcessResult(taskConfigs, errorListener));
            // Archives are listed and sorted in both branches, because deletion at the end needs
            // the list too.
            archivesList = new List<string>(VnxLogGrabber3.EnumerateArchives(serverName));
            archivesList.Sort();

            if (!needCollectSecurityLog)
            {
                // Picks the archives needed to cover events after the stored time written.
                var logsForCollect = new List<string>(VnxLogGrabber3.LogsToRead(archivesList, lastEventInfo.Position.TimeWritten));
                evtLogsToRead = new List<string>(logsForCollect);
                evtLogsToRead.Sort();

                if (evtLogsToRead.Count > 0)
                {
                    // Converted copies go to a new random folder under vnxTempPath, and the
                    // converted paths replace the list.
                    if (VnxLogGrabber3.NeedConvert)
                    {
                        var newTempPath = Funcs.Combine(vnxTempPath, Path.GetRandomFileName());
                        Directory.CreateDirectory(newTempPath);
                        evtLogsToRead = new List<string>(VnxLogGrabber3.ConvertToEvtx(logsForCollect, newTempPath));
                    }

                    // One task per archive file, each loaded from the file instead of the live
                    // log.
                    var archiveConfigs = GenerateTaskConfigList(evtLogsToRead, savePath);

                    result.AddRange(RunEcAndProcessResult(archiveConfigs, errorListener));
                    // Looks for the stored position in the first entry of the list; if it is not
                    // there, events between the last run and that file were lost and a warning
                    // gives the gap.
                    if (!VnxLogGrabber3.FindPositionInLogFile(evtLogsToRead[0], lastEventInfo.Position))
                    {
                        Tracer.TraceFormatInfo(@"Log overwritten. Last log of necessary logs sets. Server: {0}. File: {1}", serverName, evtLogsToRead[0]);
                        var forError = VnxLogGrabber3.GetFirstPositionInLogFile(evtLogsToRead[0]);
                        var error = EcRunnerForVnx.GenerateLogOverwriteWarning("Security", lastEventInfo.Position.TimeWritten, forError.TimeWritten, this.serverName);
                        Tracer.TraceErrors(error);
                        errorListener.Add(error);
                    }
                    else
                    {
                        Tracer.TraceFormatInfo(@"Last log checked {1}. Server: {0}", serverName, evtLogsToRead[0]);
                    }

                }
                else
                {
                    Tracer.TraceFormatInfo(@"Archive lists is empty. Server {0}", serverName);
                    // Falls back to now when the live log's first position can't be read.
                    var earlistLogTime = DateTime.UtcNow;
                    try
                    {
                        earlistLogTime = VnxLogGrabber3.GetFirstPositionInLog(serverName).TimeWritten;
                    }
                    catch (Win32Exception exc)
                    {
                        // Only a Win32 error with native code 38 is tolerated; any other code is
                        // rethrown.
                        const int logTruncatedError = 38;
                        if (exc.NativeErrorCode != logTruncatedError)
                        {
                            throw;  // not truncated log, something went wrong
                        }
                    }

                    // With no archives, the gap runs from the stored time to the earliest live
                    // event.
                    var error = GenerateLogOverwriteWarning(VnxLogName, lastEventInfo.Position.TimeWritten, earlistLogTime, serverName);
                    Tracer.TraceErrors(error);
                    errorListener.Add(error);
                }
            }

            // Stays at MinValue if the retention read throws; the failure is only traced and the
            // deletion below still runs.
            var retentionDate = DateTime.MinValue;
            try
            {
                var date = ReadRetention();
                retentionDate = date;
            }
            catch (Exception exception)
            {
                Tracer.TraceFormatInfo(@"Retention read failed. {0}", exception);
            }


            // Delete old archived logs
            VnxLogGrabber3.DeleteOldLogs(VnxLogGrabber3.LogsToRemove(archivesList, retentionDate));
            return result;
        }

        /// <summary>
        /// Builds a single task for info's log from the stored LastRN and LastTW, with a filter of
        /// pre-Vista success and failure events and an empty exclusion.
        /// </summary>
        protected virtual ICollection<ITaskConfig> GenerateTaskConfigList(LastEventInfo info, string savePath, bool seekLastFirstRun)
        {
            var resultList = new List<ITaskConfig>();

            var includeEventsFormat = Funcs.Formatter(
                TechnicalResources.STR_XML_INCLUDING_FILTER,
                TechnicalResources.STR_XML_FILTER_SUCCESS_PRE_VISTA + TechnicalResources.STR_XML_FILTER_FAILURE_PRE_VISTA);
            var excludeEventsFormat = Funcs.Formatter(TechnicalResources.STR_XML_EXCLUDING_FILTER, string.Empty);
            var currentLogFilterFormat = Funcs.Formatter(TechnicalResources.STR_XML_FILTER, includeEventsFormat, excludeEventsFormat);

            ITaskConfig currentLogTaskConfig = new TaskConfigClass();
            currentLogTaskConfig.SetEventLog(info.LogName);
            currentLogTaskConfig.SetFilter(currentLogFilterFormat);
            currentLogTaskConfig.SetLastPosition(info.LastRN, info.LastTW);
            // True makes the collector seek the stored position; false is passed when the live log
            // must be read from its start.
            currentLogTaskConfig.SeekLastFirstRun = seekLastFirstRun;
            currentLogTaskConfig.SetSavePath(savePath);
            currentLogTaskConfig.PreferredAPI = eCOLLECT_API.eWINEVT;
            resultList.Add(currentLogTaskConfig);

            return resultList;
        }

        /// <summary>
        /// Builds one Security task per archive file, with the same filter as the live-log overload
        /// and no stored position.
        /// </summary>
        protected static ICollection<ITaskConfig> GenerateTaskConfigList(ICollection<string> lastSetLogfiles, string savePath)
        {
            var resultList = new List<ITaskConfig>();

            var includeEventsFormat = Funcs.Formatter(
                TechnicalResources.STR_XML_INCLUDING_FILTER,
                TechnicalResources.STR_XML_FILTER_SUCCESS_PRE_VISTA + TechnicalResources.STR_XML_FILTER_FAILURE_PRE_VISTA);
            var excludeEventsFormat = Funcs.Formatter(TechnicalResources.STR_XML_EXCLUDING_FILTER, string.Empty);
            var currentLogFilterFormat = Funcs.Formatter(TechnicalResources.STR_XML_FILTER, includeEventsFormat, excludeEventsFormat);
            foreach (var logfile in lastSetLogfiles)
            {
                ITaskConfig info = new TaskConfigClass();
                info.SetEventLog("Security");
                info.SetFilter(currentLogFilterFormat);
                info.SeekLastFirstRun = false;
                info.SetSavePath(savePath);
                // The task reads this file instead of the live event log.
                info.SetLoadFromEvtFile(logfile);
                info.PreferredAPI = eCOLLECT_API.eWINEVT;
                resultList.Add(info);
            }
            return resultList;
        }
        /// <summary>
        /// Builds a warning that names the log, both times in UTC and the gap in whole hours.
        /// </summary>
        public static Error GenerateLogOverwriteWarning(
            string logName, DateTime lastCollectedEventTime, DateTime earlistLogEventTime, string serverName)
        {
            // The cast drops the fraction: 14:30 minus 12:00 gives 2, and a gap under an hour
            // gives 0, which the next step raises to 1.
            var difference = (int)(earlistLogEventTime - lastCollectedEventTime).TotalHours;
            if (difference == 0)
            {
                difference = 1;
            }

            var message = Funcs.CurrentCultureFormatter(Resources.ErrorLogOverwriting, logName,
                        lastCollectedEventTime.ToUniversalTime(), earlistLogEventTime.ToUniversalTime(), difference);
            var error = new Error(SeverityLevel.Warning, serverName, message);
            return error;
        }
    }
}

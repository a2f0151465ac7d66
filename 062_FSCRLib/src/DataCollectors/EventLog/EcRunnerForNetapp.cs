/*
 * Collects a filer's event logs by grabbing archived event log files and handing them to the event
 * collector as task configurations. EventCollect resumes from the first stored position and calls
 * GrabEvtLogs, where a NetAppLogGrabber2 selects the files to read and checks for log overwrite.
 * GenerateTaskConfigList then builds one filtered task per file, and RunEcAndProcessResult runs
 * them and produces the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using EventCollectorLib;
using FSCRLib.EventLogManagement;
using FSCRLib.NetAppFunctions.Helper.NonSdk;
using FSCRLib.NetAppFunctions.SevenMode;
using FSCRLib.Properties;
using FSCRLib.ServerSessions;
using RepositoryLib;
using sessioninterfaces.DiscoveryControls;


namespace FSCRLib.DataCollectors.EventLog
{
    internal class EcRunnerForNetapp : EcRunner
    {
        public const string LogName = "netappfiler";

        /// <summary>
        /// Used both by the grabber and by the CIFS configuration check.
        /// </summary>
        private NaConnectionParameters naConnectionParameters;

        private string tempPath;

        /// <summary>
        /// Supplies the custom log share path and the rotation pause given to the grabber.
        /// </summary>
        private OntapCollectionSettings onTapSettings;

        public EcRunnerForNetapp(string sessionServer, string sessionFolder, string tempPath, NaConnectionParameters naConnectionParameters, OntapCollectionSettings onTapSettings)
            : base(sessionServer, sessionFolder)
        {
            this.tempPath = tempPath;
            this.naConnectionParameters = naConnectionParameters;
            this.onTapSettings = onTapSettings;
        }

        /// <summary>
        /// Only the first entry of lastEventRead is used; an empty collection starts from the
        /// initial position for LogName on this runner's server. There is no per-directory loop and
        /// no catch here, so exceptions from grabbing leave this method.
        /// </summary>
        public override ICollection<EventLogFile> EventCollect(ICollection<LastEventInfo> lastEventRead, string outfilePath, IErrorListener errorListener)
        {
            if (lastEventRead == null) throw new ArgumentNullException("lastEventRead");
            LastEventInfo lastevtInfo;
            if (lastEventRead.Count > 0)
                lastevtInfo = new List<LastEventInfo>(lastEventRead)[0];
            else
                lastevtInfo = LastEventInfo.GetInitialEventInfo(LogName, serverName);

            ICollection<string> filesToRead = GrabEvtLogs(lastevtInfo, tempPath, errorListener);

            ICollection<EventCollectorLib.ITaskConfig> tasks = GenerateTaskConfigList(filesToRead, outfilePath);
            return RunEcAndProcessResult(tasks, errorListener);
        }


        protected ICollection<string> GrabEvtLogs(LastEventInfo lastEventRead, string tempPath, IErrorListener errorListener)
        {
            // Stays DateTime.MinValue if ReadRetention throws; that failure is only traced.
            DateTime logAutoSaveTime = DateTime.MinValue;
            try
            {
                DateTime retentionLimit = EcRunner.ReadRetention();
                logAutoSaveTime = retentionLimit;
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(@"Could not read server retention settings. Error: '{0}'.", e);
            }

            // Each call gets its own randomly named working folder under tempPath.
            string taskTempFolder = Funcs.Combine(tempPath, Path.GetRandomFileName());
            Directory.CreateDirectory(taskTempFolder);

            NetAppLogGrabber2 naGrabber =
                new NetAppLogGrabber2(this.naConnectionParameters,
                                      this.serverName, logAutoSaveTime,
                                      taskTempFolder);
            naGrabber.CustomLogShareUncPath = this.onTapSettings.CustomLogSharePath;

            naGrabber.EvtSavePause = this.onTapSettings.RotationPause;

            // A failed CIFS configuration check is only traced, and grabbing still goes ahead.
            if (!NaVerificator7Mode.VerifyCifsConfig(naConnectionParameters, new NetAppReport()))
            {
                Tracer.TraceFormatInfo(@"Failed verification of current configuration");
            }
            EventLogPosition lastposition = lastEventRead.Position;

            Tracer.TraceFormatInfo(@"Grabbing Events for '{0}', from '{1}.", this.serverName, lastposition.RecordNumber, lastposition.TimeWritten);

            // The stored position is passed unchanged, including Initial, with no five-minute
            // substitute start.
            naGrabber.ProcessLogFiles(lastposition);
            // The overwrite warning is raised only when the grabber reports AutoSave and its
            // LastPosition differs from FoundPosition; in every other case the success trace is
            // written.
            if (naGrabber.AutoSave && (naGrabber.LastPosition != naGrabber.FoundPosition))
            {
                Tracer.TraceFormatInfo(@"EcRunnerForNetapp: Failed to check overwrite log info on {0}. Trying the next ", this.serverName);

                Error error = EcRunnerForCelerra.GenerateLogOverwriteWarning(Resources.SystemEventLogName, naGrabber.LastPosition.TimeWritten, naGrabber.FoundPosition.TimeWritten,
                    this.serverName);
                Tracer.TraceErrors(error);
                errorListener.Add(error);
            }
            else
            {
                Tracer.TraceFormatInfo(@"Log Overwrite on {0} checked with success. Server: '{0}'.", this.serverName);
            }

            // The grabber's LogsToRemove are deleted before its LogsToRead are returned.
            NetAppLogGrabber2.DeleteOldFiles(naGrabber.LogsToRemove);
            return naGrabber.LogsToRead;
        }


        /// <summary>
        /// Builds one task per archive file, in the order of fileslist, all sharing the same filter
        /// and the same save path; an empty list gives no tasks.
        /// </summary>
        protected static ICollection<ITaskConfig> GenerateTaskConfigList(ICollection<string> fileslist, string taskSessionPath)
        {
            ITaskConfig tc;
            List<ITaskConfig> clTaskList = new List<ITaskConfig>();
            // The including filter joins the success and failure filter fragments, and the
            // excluding filter is formatted with an empty string.
            string sXmlIncFilter = Funcs.Formatter(TechnicalResources.STR_XML_INCLUDING_FILTER, TechnicalResources.STR_XML_FILTER_SUCCESS_PRE_VISTA +
                                                                        TechnicalResources.STR_XML_FILTER_FAILURE_PRE_VISTA);
            string sXmlExclFilter = Funcs.Formatter(TechnicalResources.STR_XML_EXCLUDING_FILTER, string.Empty);

            string filter = Funcs.Formatter(TechnicalResources.STR_XML_FILTER, sXmlIncFilter, sXmlExclFilter);
            foreach (String arcFileToProcess in fileslist)
            {

                tc = new TaskConfigClass();
                tc.SetEventLog(LogName);
                tc.SetFilter(filter);
                // Each task loads events from its archive file rather than from a live log, and
                // SeekLastFirstRun is turned off.
                tc.SeekLastFirstRun = false;
                tc.SetSavePath(taskSessionPath);
                tc.SetLoadFromEvtFile(arcFileToProcess);
                tc.PreferredAPI = 2;
                clTaskList.Add(tc);

            }


            return clTaskList;

        }

    }
}

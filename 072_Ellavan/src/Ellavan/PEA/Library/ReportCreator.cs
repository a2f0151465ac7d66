/*
 * Runs the external engine executable to produce one report file and reports progress through a
 * status event. Initialize stores the target path and an optional argument string. Run deletes any
 * old file, launches the engine from the install directory, waits for it, then judges success by
 * whether the report file exists. Stop signals rsStopped and deletes the file.
 */
using System;
using System.IO;
using sessioninterfaces;
using System.Diagnostics;

namespace Ellavan.PEA.Library
{
    public class ReportCreator : IChangeReporterSessionReportRunner
    {
        public delegate void ReportRunnerProgressStatusEvent(SessionReportRunnerStatus status);

        private string m_reportArgument;
        private string m_reportFileName;
        /// <summary>
        /// Starts as rsFailed, so Status read before Run reports failure.
        /// </summary>
        private SessionReportRunnerStatus m_status = SessionReportRunnerStatus.rsFailed;
        private ReportRunnerProgressStatusEvent m_onChangeStatus;
        private string m_errorText = string.Empty;

        public ReportCreator()
		{
		}
        #region Public Members
        public event ReportRunnerProgressStatusEvent OnChangeStatus
        {
            add { m_onChangeStatus += value; }
            remove { m_onChangeStatus -= value; }
        }
        public SessionReportRunnerStatus Status
        {
            get { return m_status; }
        }
        public string errorText
        {
            get {return m_errorText;}
            set { m_errorText = value; }
        }
        #endregion

        #region IChangeReporterSessionReportRunner Members
        public void Initialize(IChangeReporterSession firstSession, IChangeReporterSession secondSession, string strReportFilePath, DateTime dt1, DateTime dt2, object obj)
        {
            // A non-string obj leaves the argument null, which adds nothing when concatenated into
            // the command line; the sessions and dates are not used.
            m_reportArgument = obj as string;
            m_reportFileName = strReportFilePath;
        }

        public void Run()
        {
            try
            {
                ProcessStartInfo processInfo = null;
                string strSessionFile = null;

                // Removing the old file first lets the existence check after the engine exits tell
                // a fresh report from a stale one.
                if (File.Exists(m_reportFileName))
                {
                    string fileName = m_reportFileName;
                    File.Delete(fileName);
                }

                m_status = SessionReportRunnerStatus.rsRunning;


                if (m_onChangeStatus != null)
                    m_onChangeStatus(Status);

                processInfo = new ProcessStartInfo();

                processInfo.WorkingDirectory = HelperFunc.GetPath("InstallDir");

                // Spaces become '#', so the path stays a single token in the space-separated
                // argument string.
                strSessionFile = m_reportFileName.Replace(' ', '#');

                processInfo.FileName = Program.EngineModuleName;
                // The two paths are joined with no separator, so this check needs the InstallDir
                // value to end with one.
                if (!File.Exists(processInfo.WorkingDirectory + processInfo.FileName))
                    throw new Exception(ResourceStrings.GetLocalizedString47());

                processInfo.Arguments = "-r " + strSessionFile + " " + m_reportArgument;
                processInfo.CreateNoWindow = true;
                processInfo.UseShellExecute = true;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;

                Process theRestoreProcess = Process.Start(processInfo);
                theRestoreProcess.WaitForExit();
                // Exit code 1 returns at once, leaving Status at rsRunning and raising no further
                // event.
                if (theRestoreProcess.ExitCode == 1) return;
                if (File.Exists(m_reportFileName))
                {
                    m_status = SessionReportRunnerStatus.rsCompleted;
                    if (m_onChangeStatus != null)
                        m_onChangeStatus(Status);
                }
                else
                {
                    m_status = SessionReportRunnerStatus.rsFailed;
                    errorText = "PEA engine run unsuccessfully: " + processInfo.Arguments.Substring(7);
                    if (m_onChangeStatus != null)
                        m_onChangeStatus(Status);
                }
            }
            catch (Exception ex)
            {
                m_status = SessionReportRunnerStatus.rsFailed;
                errorText = "Failed to run PEA engine: " + ex.Message;
                if (m_onChangeStatus != null)
                    m_onChangeStatus(Status);
            }
        }
        /// <summary>
        /// Raises rsStopped without changing m_status, so Status keeps its last value.
        /// </summary>
        public void Stop()
        {
            if (m_onChangeStatus != null)
                m_onChangeStatus(SessionReportRunnerStatus.rsStopped);
            File.Delete(m_reportFileName);
        }
        #endregion
    }
}

/*
 * Runs an external report tool for one QuietReporingFile. Run writes that file as XML into the
 * working directory taken from RegistryHelper, starts the tool, blocks until it exits, and judges
 * success by whether the report file now exists. Status and errorText hold the outcome. Stop kills
 * the running process and marks the runner, so that Run reports nothing further when its wait
 * returns.
 */
using System;

using PrivaLio;

using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using sessioninterfaces;
using static sessioninterfaces.ELM_Methods;
using ELMLib.Helpers;

namespace ELMLib
{
    /// <summary>
    /// Runs ReportCreatorApp.exe in quiet mode without a window and reports rsRunning, then
    /// rsCompleted, rsFailed or rsStopped through On_change_status.
    /// </summary>
    public class ReportRunner
    {
        public delegate void ReportRunnerProgressStatusEvent(SessionReportRunnerStatus status);
        public event ReportRunnerProgressStatusEvent On_change_status;

        readonly sessioninterfaces.ELM_Methods.QuietReporingFile quietReporingFile;
        /// <summary>
        /// Starts as rsFailed, so a runner whose Run has not been called reads as failed.
        /// </summary>
        SessionReportRunnerStatus status = SessionReportRunnerStatus.rsFailed;
        public SessionReportRunnerStatus Status
        {
            get { return status; }
        }
        Process p = null;
        /// <summary>
        /// Set by Stop. Run checks it after the process exits so that neither the completed nor the
        /// failed outcome is reported.
        /// </summary>
        bool IsStoped;
        string _errorText = string.Empty;
        public string errorText
        {
            get { return _errorText; }
            set { _errorText = value; }
        }

        public ReportRunner(QuietReporingFile quietReporingFile)
        {
            this.quietReporingFile = quietReporingFile;
        }

        public void Run()
        {
            try
            {
                // Any old report is deleted first, so a file found after the tool exits can only
                // come from this run. If the delete fails, a message box is shown, and the
                // rethrown exception ends in the outer catch as rsFailed.
                if (File.Exists(quietReporingFile.ReportPath))
                {
                    try
                    {
                        File.Delete(quietReporingFile.ReportPath);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(ELMLib.Properties.Resources.messageToolWindowAccess, ELMLib.Properties.Resources.MessageBoxWarningTitle,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        throw;
                    }
                }

                this.status = SessionReportRunnerStatus.rsRunning;
                if (On_change_status != null)
                    On_change_status(this.Status);

                var psi = new ProcessStartInfo();
                psi.WorkingDirectory = RegistryHelper.GetELMWorkingDir();
                psi.FileName = @"ReportCreatorApp.exe";
                psi.Arguments = @"-q";

                psi.CreateNoWindow = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;

                var copy = this.quietReporingFile;
                copy.eventlog = copy.eventlog.Replace(@"&amp;", @"&");
                // The tool is started with only -q and gets its settings from this
                // QuietReporting.qr file in its working directory, so the file must be written
                // before Process.Start.
                string workingDirectory = Path.Combine(psi.WorkingDirectory, "QuietReporting.qr");
                XmlUtility.WriteToFile(
                    XmlUtility.Obj2XmlStr<QuietReporingFile>(
                        this.quietReporingFile),
                    workingDirectory);

                p = Process.Start(psi);
                // Blocks the calling thread until the tool exits, whether it ends by itself or is
                // killed through Stop.
                p.WaitForExit();

                // A report file present after exit counts as success; a missing one counts as
                // failure, unless Stop was called.
                if (!IsStoped && File.Exists(quietReporingFile.ReportPath))
                {
                    this.status = SessionReportRunnerStatus.rsCompleted;
                    if (On_change_status != null)
                        On_change_status(this.Status);
                }
                else if (!IsStoped)
                {
                    this.status = SessionReportRunnerStatus.rsFailed;
                    _errorText = ELMLib.Properties.Resources.messageToolErrorAccessFile +
                                        psi.Arguments.Substring(7);

                    if (On_change_status != null)
                        On_change_status(this.Status);
                }
            }
            catch (Exception ex)
            {
                // Any exception, from deleting the old report, writing the settings or starting
                // the process, ends as rsFailed, with the message kept in errorText.
                this.status = SessionReportRunnerStatus.rsFailed;
                _errorText = "Cannot run report creator: " + ex.Message;
                if (On_change_status != null)
                    On_change_status(this.Status);
            }
        }

        /// <summary>
        /// Needs a process started by Run, since p is set only there. Stop waits for the killed
        /// process to end before deleting any partial report, and delete errors are only traced.
        /// The status becomes rsStopped, but no On_change_status event is raised here.
        /// </summary>
        public void Stop()
        {
            errorText = ELMLib.Properties.Resources.messageToolInterrupted;

            p.Kill();
            p.WaitForExit();
            this.status = SessionReportRunnerStatus.rsStopped;
            IsStoped = true;
            try
            {
                File.Delete(quietReporingFile.ReportPath);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Cannot delete " + ex.ToString());
            }        
        }
    }
}

/*
 * Reinstalls an MSI package on a remote Windows machine through WMI. RemoteReInstall connects a
 * WMI scope, copies the package into a randomly named folder under the remote Windows\Temp through
 * the C$ admin share, then runs msiexec twice with Win32_Process.Create: first the uninstall
 * command, then the install command, each with its own log. For each run, a ProcessStopGrabber is
 * subscribed before launch and then polled until the new process id shows up, and its exit code
 * becomes either success or an exception. On failure the matching msiexec log is copied into the
 * local trace folder, and the temporary remote folder is deleted whatever the outcome.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Management;
using System.Net;

using SCMLib.Impersonation;

namespace SCMLib
{
    public class RemoteAgentInstaller
    {
        /// <summary>
        /// Used only to name the local subfolder that receives failed-run logs.
        /// </summary>
        private readonly string _agentName = string.Empty;
        /// <summary>
        /// Passed to CreateScope; when null or a service account, no username is set and WMI
        /// connects as the current process identity.
        /// </summary>
        private NetworkCredential _credentials;
        private Dictionary<ProcessIdKey, UInt32> _allowedProcesses = new Dictionary<ProcessIdKey, UInt32>();

        public RemoteAgentInstaller(string moName, NetworkCredential wmiCred)
        {
            this._agentName = moName;
            _credentials = wmiCred;
        }

        /// <summary>
        /// Errors from connecting, resolving the drive or copying the package propagate. A failed
        /// uninstall pass is traced and the install still runs, while a failed install pass is
        /// rethrown after its log is saved.
        /// </summary>
        public void RemoteReInstall(string localMsiPath, string server)
        {
            string installerPath = null;
            ManagementScope scope = CreateScope(server, _credentials);
            // Connecting explicitly makes authentication or reachability errors surface before
            // anything is copied to the share.
            scope.Connect();

            // A fresh random name keeps separate runs against the same server from sharing or
            // deleting each other's files.
            string randomFolderName = Path.GetRandomFileName();

            // path to the temporary folder as seen through the admin share
            string LocalRemoteDir = Funcs.Combine(@"\\" + server, new string[] { @"C$", @"Windows", "Temp", randomFolderName });

            // path to the same folder as seen on the remote machine
            string RemoteDir = Funcs.Combine(GetRemoteSystemRoot(scope, @"C$"), new string[] { "Windows", "Temp", randomFolderName });

            try
            {
                // UNC path seen from this machine; HandleInstallFail takes its directory to find
                // the msiexec logs afterwards.
                installerPath = Funcs.Combine(LocalRemoteDir, Path.GetFileName(localMsiPath));

                // Local path as the remote msiexec sees it; logs are written beside the package so
                // they stay reachable through the share.
                string remoteInstallerPath = Funcs.Combine(RemoteDir, Path.GetFileName(localMsiPath));

                string remoteLogPath = Funcs.Combine(RemoteDir, Consts.installLogFileName);
                string remoteLog2Path = Funcs.Combine(RemoteDir, Consts.installLog2FileName);

                Tracer.TraceFormatInfo("[Start Remote Upgrade Step]: Copying installer to \"{0}\"folder...", LocalRemoteDir);
                CopyFile(localMsiPath, LocalRemoteDir);

                Tracer.TraceFormatInfo("[Start Remote Upgrade Step]: Uninstalling product on {0}...", server);
                try
                {
                    Tracer.TraceFormatInfo("[Start Remote Upgrade Step]: Removing product on {0}...", server);
                    // false selects the uninstall command and the second log file name.
                    Uninstall(scope, remoteInstallerPath, remoteLog2Path, false);
                }
                catch (NotExistAgentUninstallException)
                {
                    // A missing product is expected on a first install, so the install pass simply
                    // follows.
                    Tracer.TraceFormatInfo("[Start Remote Upgrade Step]: Product does not exist on {0}...", server);
                }
                catch (Exception ex)
                {
                    // Any other uninstall failure saves its log but does not stop the install
                    // attempt.
                    HandleInstallFail(server, installerPath, false);

                    Tracer.TraceFormatInfo("[Start Remote Upgrade Step]: Failed to uninstall product on {0}. Details: {1}.", server, ex);
                }

                try
                {
                    Tracer.TraceFormatInfo("[Start Remote Upgrade Step]: Installing product on {0}...", server);
                    // true selects the install command and the first log file name.
                    Uninstall(scope, remoteInstallerPath, remoteLogPath, true);
                }
                catch (Exception ex)
                {
                    HandleInstallFail(server, installerPath, true);
                    throw ex;
                }
            }
            finally
            {
                Tracer.TraceFormatInfo("[End Remote Upgrade Step]: Removing installation files on {0}...", server);
                // RemoveRemoteDir never throws, so cleanup cannot replace an exception coming out
                // of the try block.
                RemoveRemoteDir(LocalRemoteDir);
            }
        }

        /// <summary>
        /// Runs one msiexec pass remotely and blocks until that process has stopped, translating
        /// its result into a return or an exception.
        /// </summary>
        private void Uninstall(ManagementScope scope, string msiFilePath, string logFilePath, bool isInstall)
        {
            var command = isInstall ?
                Consts.msiexecInstallCommand :
                Consts.msiexecUninstallCommand;

            // The stop-event subscription must be active before Create is called, otherwise a
            // short-lived msiexec could exit before its event is caught.
            var scan = new ProcessStopGrabber(scope);
            scan.Start();
            scan.WaitForSubscription();

            try
            {
                var outParamsforUninstall = CallUninstall(scope, msiFilePath, logFilePath, command);

                UInt32 retValue = 0;

                // A missing ReturnValue is treated as a failed launch rather than as success.
                if ((outParamsforUninstall.Properties[Consts.ReturnValue] != null) && (outParamsforUninstall.Properties[Consts.ReturnValue].Value != null))
                {
                    retValue = (UInt32)outParamsforUninstall.Properties[Consts.ReturnValue].Value;
                    Tracer.TraceFormatInfo("Win32_Process->create() returned {0} of {1}", retValue, scope.Path.Server);
                }
                else
                {
                    Tracer.TraceFormatInfo("Win32_Process->create() failed. Package file <{0}> not specified.", msiFilePath);
                    throw new Exception(string.Format("Win32_Process->create() failed. Package file <{0}> not specified.", msiFilePath));
                }

                // Any nonzero Create result means no process was started, so nothing is awaited.
                ThrowExceptionOn(retValue);

                if ((outParamsforUninstall.Properties[Consts.ProcessId] != null) && (outParamsforUninstall.Properties[Consts.ProcessId].Value != null))
                {
                    var processIdKey = new ProcessIdKey((UInt32)outParamsforUninstall.Properties[Consts.ProcessId].Value, Consts.awkWMICreateWhatalias);
                    Tracer.TraceFormatInfo("Process Id:{0} of {1}", processIdKey.ProcessId, scope.Path.Server);

                    var processExitCode = WaitForProcessCompleted(scan, processIdKey);

                    // -1 is traced as unknown and treated as success, as is 0; 1605 becomes
                    // NotExistAgentUninstallException, which RemoteReInstall treats as product not
                    // installed; every other code throws.
                    switch (processExitCode)
                    {
                        case -1:
                            Tracer.TraceFormatInfo("returnValue={0} of {1}", processIdKey.ProcessId, "unknown", scope.Path.Server);
                            break;
                        case 0:
                            Tracer.TraceFormatInfo("returnValue={0} of {1}", processIdKey.ProcessId, processExitCode, scope.Path.Server);
                            break;
                        case 1605:
                            throw new NotExistAgentUninstallException(String.Format("returnValue={0} of {1}", processIdKey.ProcessId, processExitCode, scope.Path.Server));
                        default:
                            throw new Exception(String.Format("returnValue={0} of {1}", processIdKey.ProcessId, processExitCode, scope.Path.Server));
                    }
                }
                else
                {
                    Tracer.TraceFormatInfo("Can't get ProcessId value after calling <win32_Process>->create() of {0}", scope.Path.Server);
                    throw new Exception(string.Format("Can't get ProcessId value after calling <win32_Process>->create() of {0}", scope.Path.Server));
                }
            }
            finally
            {
                Tracer.TraceFormatInfo("remove obtainment of processes result of {0}", scope.Path.Server);
                // In finally so the subscription is released even when Create fails or the exit
                // code throws.
                scan.Stop();
            }
        }

        /// <summary> Waits for process completion using win32_ProcessStopTrace </summary>
        private int WaitForProcessCompleted(ProcessStopGrabber watcher, ProcessIdKey processIdKey)
        {
            // Polls once per second with no timeout, returning only when the grabber reports an
            // exit code for this key.
            while (true)
            {
                int processExitCode;
                if (watcher.GetNewEvents().TryGetValue(processIdKey, out processExitCode))
                {
                    return processExitCode;
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Builds the msiexec command line from the command, package path and log path, then
        /// invokes Create on Win32_Process in the given scope; the raw output parameters are
        /// returned unchecked.
        /// </summary>
        private ManagementBaseObject CallUninstall(ManagementScope scope, string msiFilePath, string logFilePath, string command)
        {
            Tracer.TraceFormatInfo("creating InParams obj for uninstall method of win32_process of {0}", scope.Path.Server);

            var processClassPath = new ManagementPath(Consts.Win32_Process);
            var processClass = new ManagementClass(scope, processClassPath, null);

            var inParams = processClass.GetMethodParameters(Consts.CreateMethod);

            var commandLine = string.Format(Consts.msiexecExpression, command, msiFilePath, logFilePath);

            inParams[Consts.cMDLINE] = commandLine;

            var outParams = processClass.InvokeMethod(Consts.CreateMethod, inParams, null);

            return outParams;
        }

        /// <summary>
        /// Maps Win32_Process.Create return codes to exceptions: 0 returns normally, 2 and 3 become
        /// UnauthorizedAccessException, 8 carries the privilege names, 9 FileNotFoundException, 21
        /// ArgumentException, and any other code a plain Exception with the number.
        /// </summary>
        private void ThrowExceptionOn(UInt32 retValue)
        {
            switch (retValue)
            {
                case 0:
                    return;

                case 2:
                case 3:
                    throw new UnauthorizedAccessException();

                case 8:
                    throw new Exception(string.Format("{0} (SE_CREATE_TOKEN_NAME, SE_ASSIGNPRIMARYTOKEN_NAME, or SE_INCREASE_QUOTA_NAME)", retValue.ToString()));

                case 9:
                    throw new System.IO.FileNotFoundException();

                case 21:
                    throw new ArgumentException();

                default:
                    throw new Exception(retValue.ToString());
            }
        }

        /// <summary>
        /// Copies the log of the failed pass from the remote folder into Globals.TraceLogPath under
        /// the agent name, overwriting an older copy. Every error is only traced, so the original
        /// failure still reaches the caller.
        /// </summary>
        private void HandleInstallFail(string server, string installerPath, bool isInstall)
        {
            string logFileName, dirName;

            // The log name must match the one CallUninstall was given for that pass: install uses
            // the first log name, uninstall the second.
            string tempLogName = Funcs.Combine(Path.GetDirectoryName(installerPath), isInstall ? Consts.installLogFileName : Consts.installLog2FileName);
            Tracer.TraceFormatInfo("Trying to save installation log from \"{0}\"...", tempLogName);
            try
            {
                if (File.Exists(tempLogName))
                {
                    dirName = Funcs.Combine(Globals.TraceLogPath, _agentName);
                    if (!Directory.Exists(dirName))
                        Directory.CreateDirectory(dirName);
                    // The saved name is built from the server and the log file name, so logs from
                    // different servers land in separate files.
                    logFileName = Funcs.Combine(dirName, String.Format(Consts.errorInstallLogFileName, server, Path.GetFileName(tempLogName)));
                    File.Copy(tempLogName, logFileName, true);
                }
                else
                {
                    Tracer.TraceFormatInfo("File \"{0}\" not found.", tempLogName);
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Getting install log error: {0}.", ex.ToString());
            }
        }

        /// <summary>
        /// Builds an unconnected scope for the server with impersonation, enabled privileges and
        /// packet-privacy authentication, so WMI traffic is encrypted.
        /// </summary>
        private ManagementScope CreateScope(string server, NetworkCredential cred)
        {
            var connectionUri = new ManagementScope(string.Format(Consts.connectionUriFormatter, server));

            var opt = new ConnectionOptions();

            opt.Impersonation = ImpersonationLevel.Impersonate;
            opt.EnablePrivileges = true;

            if (cred != null)
            {
                // Explicit credentials are set only for non-service accounts; otherwise the
                // caller's own identity is used.
                if (!ImpersonateHelper.IsServiceAccount(cred))
                {
                    opt.Username = cred.UserName;
                    opt.Password = cred.Password;
                }
            }

            opt.Authentication = AuthenticationLevel.PacketPrivacy;

            connectionUri.Options = opt;

            return connectionUri;
        }

        /// <summary>
        /// Queries Win32_LogicalDisk for the given drive and returns the Name of the first match,
        /// which becomes the root of the remote-side path. An empty result throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string GetRemoteSystemRoot(ManagementScope scope, string driveLetter)
        {
            var win32LogicalDiskQuerystring = Funcs.Formatter(Consts.win32LogicalDiskQuerystring, new object[] { driveLetter });
            var queryWin32LogicalDisk = new ObjectQuery(win32LogicalDiskQuerystring);

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, queryWin32LogicalDisk))
            {
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (ManagementObject queryObj in results)
                    {
                        try
                        {
                            return (string)queryObj.Properties["Name"].Value;
                        }
                        finally
                        {
                            // The finally runs after Name is read, so each returned object is
                            // disposed before the method returns.
                            queryObj.Dispose();
                        }
                    }
                }

                throw new ArgumentOutOfRangeException("driveLetter", Funcs.Formatter("Drive {0} was not found on remote machine \"{1}\".", new object[] { driveLetter, scope.Path.Server }));
            }
        }

        private void RemoveRemoteDir(string path)
        {
            try
            {
                string str = path;
                bool recursive = true;
                // Recursive, so the copied package and any msiexec logs go with the folder.
                Directory.Delete(str, recursive);
                Tracer.TraceFormatInfo("{0} successfully removed", path);
            }
            catch (Exception error)
            {
                // Failures are only traced, leaving the folder behind on the remote machine.
                Tracer.TraceFormatInfo("{0} (not removed) Reason: {1}", path, error);
            }
        }

        /// <summary>
        /// Creates the target folder when needed and overwrites a file of the same name already
        /// there.
        /// </summary>
        private void CopyFile(string sourceFilePath, string targetDirPath)
        {
            if (!Directory.Exists(targetDirPath))
            {
                Directory.CreateDirectory(targetDirPath);
            }
            File.Copy(sourceFilePath, Funcs.Combine(targetDirPath, Path.GetFileName(sourceFilePath)), true);
        }
    }
}

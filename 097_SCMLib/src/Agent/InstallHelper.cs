/*
 * Installs, configures and inspects the agent Windows service and decides whether a reported agent
 * version is acceptable. Local registration goes through the service-management wrappers, while
 * remote work uses ServiceController, WMI and the remote registry. RegisterService creates the
 * service and hands it to UpdateService for recovery actions, description, binary path and display
 * name. Most remote helpers run their work inside HangingMethodWrapper with a caller-supplied
 * timeout and pass results out through captured locals. Version support compares first against
 * this library's own file version, then against SupportedAgentVersions ranges that CheckSAV fills
 * in and filters before use.
 */
#region

using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Management;
using SCMLib.Impersonation;
using SCMLib.ServiceManagement;
using PrivaLio.AgentsUpgrade;


using ServiceParameters = SCMLib.ServiceManagement.ServiceParameters2;
using ServiceController = SCMLib.ServiceManagement.ServiceController;
using Microsoft.Win32;

#endregion

namespace SCMLib.Agent
{
    public static class InstallHelper
    {
        public const string SupportedAgentVersionsFile = "SupportedAgentVersions.xml";

        /// <summary>
        /// Builds one range whose minimum and maximum both equal this library's file version, so
        /// only that exact version falls inside it.
        /// </summary>
        internal static SupportedAgentVersions CreateDefaultSupportedAgentVersions()
        {
            SupportedAgentVersions result = new SupportedAgentVersions();
            AgentVersionRange range = new AgentVersionRange();
            range.MaxVersion = new Version(Funcs.FileVersion.FileVersion);
            range.MinVersion = new Version(Funcs.FileVersion.FileVersion);
            result.Versions.Add(range);
            return result;
        }

        private static readonly Version DEFAULT_VERSION = new Version(99, 99, 99, 99);

        public static readonly Guid Sccr30AgentStorage = new Guid("{8FCD8B5C-3D36-4055-A037-878BE54E2CF9}");

        /// <summary>
        /// The readonly field fixes the reference, not the contents, so callers can still add to or
        /// remove from this shared list.
        /// </summary>
        public static readonly List<string> SccrPre40ServiceNames = new List<string>
        {
            Globals.ObsoleteAgentServiceName,
            Globals.ClientServiceName
        };

        static public void UnregisterService(Service service)
        {
            service.DeleteService();
        }

        static public void RegisterService(string binaryPath)
        {
            RegisterService(binaryPath, Globals.AgentServiceDisplayName);
        }

        /// <summary>
        /// Creates the agent service as its own process with automatic start and normal error
        /// control, then passes it to UpdateService, which writes the binary path again along with
        /// the other settings; the Service handle is disposed afterwards.
        /// </summary>
        static public void RegisterService(string binaryPath, string displayName)
        {
            ServiceHelper serviceHelper = new ServiceHelper(null);
            Service service = serviceHelper.CreateService(Globals.AgentServiceName, 
                                                          ServiceController.ServiceType.Win32OwnProcess, 
                                                          ServiceController.StartType.AutoStart,
                                                          ServiceController.ErrorControl.ErrorNormal, 
                                                          binaryPath);
            UpdateService(service, binaryPath, displayName);
            service.Dispose();
        }

        public static void UpdateService(Service service, string binaryPath)
        {
            UpdateService(service, binaryPath, Globals.AgentServiceDisplayName);
        }
        
        /// <summary>
        /// Makes three separate writes to the service: failure actions, description, then the main
        /// parameters.
        /// </summary>
        public static void UpdateService(Service service, string binaryPath, string displayName)
        {
            if (service == null)
                throw new ArgumentNullException("service");

            ServiceController.ServiceFailureActions failActions = new ServiceController.ServiceFailureActions();
            // The first failure restarts the service after a delay and the second slot is None;
            // cActions must equal the array length so the native structure describes the right
            // number of entries.
            failActions.lpsaActions = new ServiceController.SCAction[2];
            failActions.cActions = failActions.lpsaActions.Length;
            // The reset period is in seconds (86400), while the restart delay below is in
            // milliseconds (60000); after a day without failures the count returns to zero and the
            // next failure restarts again.
            failActions.dwResetPeriod = 60 * 60 * 24; // 24 hours
            failActions.lpsaActions[0].Delay = 60 * 1000; // 60 seconds
            failActions.lpsaActions[0].ActionType = ServiceController.SCActionType.Restart;
            // With None in the last slot, a second failure inside the reset period, and any later
            // one, leaves the service stopped.
            failActions.lpsaActions[1].ActionType = ServiceController.SCActionType.None;

            service.FailureActions = failActions;

            ServiceController.ServiceDescription desc = new ServiceController.ServiceDescription();
            desc.lpDescription = Properties.Resources.STR_AGENT_DESCRIPTION;

            service.SetOptionalParameters(ServiceController.InfoLevel.Description, desc);

            // Starting from the current parameters keeps every field except the binary path and
            // display name as the service already has them.
            ServiceParameters parameters = service.Paramerters2;

            parameters.BinaryPath = binaryPath;
            parameters.DisplayName = displayName;

            service.SetParameters2(parameters);

        }

        /// <summary>
        /// Runs RemoteReInstall of the given MSI on serverName, using an installer built from
        /// moName and the WMI credentials, inside HangingMethodWrapper bounded by timeOut;
        /// AgentDeploy passes seven times its base timeout here.
        /// </summary>
        static public void InstallAgent(string msiPath, string serverName, System.Net.NetworkCredential wmiCred, uint timeOut, string moName)
        {
            RemoteAgentInstaller installer = new RemoteAgentInstaller(moName, wmiCred);
            HangingMethodWrapper wmp = new HangingMethodWrapper(
                delegate
                {
                    installer.RemoteReInstall(msiPath, serverName);
                }
                , timeOut);
            wmp.Execute();
        }

        /// <summary>
        /// Returns at once if the agent service already reports Running; otherwise it starts the
        /// service and waits. The same timeOut is given to HangingMethodWrapper and used as seconds
        /// for WaitForStatus.
        /// </summary>
        static public void StartAgentService(string serverName, uint timeOut)
        {
            HangingMethodWrapper wmp = new HangingMethodWrapper(
                delegate
                {
                    using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController(Globals.AgentServiceName, serverName))
                    {
                        if (sc.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                        {
                            return;
                        }

                        try
                        {
                            sc.Start();
                            sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, new TimeSpan(0, 0, (int)timeOut));
                            return;
                        }
                        catch (Exception)
                        {
                            // Start can throw when the service is already starting, or the first
                            // wait can time out; a second full wait lets a service that reaches
                            // Running late still count as success.
                            try
                            {
                                sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, new TimeSpan(0, 0, (int)timeOut));
                                return;
                            }
                            catch (System.ServiceProcess.TimeoutException)
                            {
                            }
                            // Reached only when the second wait timed out; throw rethrows the
                            // exception from Start or the first wait, while any other exception
                            // from the second wait escapes directly.
                            throw;
                        }
                    }
                }
                , timeOut);
            wmp.Execute();
        }

        /// <summary>
        /// The result starts as Stopped and keeps that value unless the delegate gets as far as
        /// reading sc.Status.
        /// </summary>
        static public System.ServiceProcess.ServiceControllerStatus GetAgentServiceStatus(string serverName, uint timeOut)
        {
            System.ServiceProcess.ServiceControllerStatus result = System.ServiceProcess.ServiceControllerStatus.Stopped;
            HangingMethodWrapper wmp = new HangingMethodWrapper(
                delegate
                {
                    using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController(Globals.AgentServiceName, serverName))
                    {
                        result = sc.Status;
                    }
                }
                , timeOut);
            wmp.Execute();
            return result;
        }

        /// <summary>
        /// Uses WMI Win32_Service.ChangeStartMode rather than the service-control wrappers, and
        /// runs without HangingMethodWrapper, so it has no timeout of its own.
        /// </summary>
        static public void SetAgentServiceStartMode(string serverName, System.Net.NetworkCredential wmiCred, System.ServiceProcess.ServiceStartMode mode)
        {
            ManagementScope scope = new ManagementScope(
                string.Format(@"\\{0}\Root\CIMV2", serverName), null);
            ConnectionOptions connect = new ConnectionOptions();

            // A user name and password are set only for a credential that ImpersonateHelper does
            // not treat as a service account; with null or a service account the connection runs
            // as the caller's own identity.
            if (wmiCred != null)
            {
                if (!ImpersonateHelper.IsServiceAccount(wmiCred))
                {
                    connect.Username = wmiCred.UserName;
                    connect.Password = wmiCred.Password;
                }
            }
            scope.Options = connect;
            ManagementPath path = new ManagementPath(string.Format("Win32_Service.Name='{0}'", Globals.AgentServiceName));
            using (ManagementObject service = new ManagementObject(scope, path, null))
            {
                using (ManagementBaseObject param = service.GetMethodParameters("ChangeStartMode"))
                {
                    // The enum name is sent as text, so ServiceStartMode.Automatic becomes the
                    // string Automatic.
                    param["StartMode"] = mode.ToString();
                    // The output parameters are disposed unread, so only a failure that WMI raises
                    // as an exception reaches the caller; a nonzero ReturnValue does not.
                    using (ManagementBaseObject res = service.InvokeMethod("ChangeStartMode", param, null))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates every service on serverName and matches the agent name ignoring case; the
        /// loop keeps going after a match so that each enumerated controller is disposed.
        /// </summary>
        static public bool CheckServiceExistence(string serverName, uint timeOut)
        {
            bool result = false;
            HangingMethodWrapper wmp = new HangingMethodWrapper(
                 delegate
                 {
                     foreach (System.ServiceProcess.ServiceController sc in System.ServiceProcess.ServiceController.GetServices(serverName))
                     {
                         if (string.Equals(sc.ServiceName, Globals.AgentServiceName, StringComparison.OrdinalIgnoreCase))
                         {
                             result = true;
                         }
                         sc.Dispose();
                     }
                 }
                , timeOut);
            wmp.Execute();
            return result;
        }

        /// <summary>
        /// Reads the Release value under the .NET Framework 4 Full setup key of the remote HKLM
        /// hive and maps it to a version. Returns true only for 4.8 or higher; a missing key, a
        /// missing value or a release below the lowest mapped threshold gives false. The registry
        /// calls and the int cast can throw, and CanInstallAgent handles that.
        /// </summary>
        private static bool DetectDotNetViaRegistryImpl(string serverName)
        {
            Version fwv = null;
            using (RegistryKey ndpKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, serverName).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                // Example: Release 528040 maps to 4.8 and returns true; 461808 maps to 4.7.2,
                // fails the 4.8 test and falls through with fwv set.
                if ((ndpKey != null) && (ndpKey.GetValue("Release") != null) && GetDotNetVersionViaRegistry((int)ndpKey.GetValue("Release"), out fwv) && (fwv >= new Version("4.8")))
                {   // true means .NET version >= 4.8
                    Tracer.TraceInfo($"\r\nEllavan Compression Service Version is {fwv} on \"{serverName}\" which is not installed/supported/release");

                    return true;
                }

                // fwv is non-null here only when a release was mapped but is below 4.8, so that
                // case logs the detected version before the general message.
                if (fwv != null)
                    Tracer.TraceInfo($"\r\nEllavan Compression Service Version is {fwv} on \"{serverName}\" which is not installed/supported/release");
                Tracer.TraceInfo("\r\nRegistry Key does not exist which means Ellavan Compression Service is not installed yet");
                return false;
            }
        }

        public static bool DetectDotNetViaRegistry(string serverName)
        {
            return DetectDotNetViaRegistryImpl(serverName);
        }

        /// <summary>
        /// Tests thresholds from highest to lowest, so the first one the key reaches decides the
        /// result; for example 394802 fails every test above it and yields 4.6.2. Keys below 378389
        /// give null and false.
        /// </summary>
        private static bool GetDotNetVersionViaRegistry(int releaseKey, out Version dotNetVersion)
        {
            if (releaseKey > 533320)
            {
                dotNetVersion = DEFAULT_VERSION;
                return true;
            }
            // Only exactly 533320 gets here, because greater keys returned above; it yields the
            // same 4.8 as the next branch.
            if (releaseKey >= 533320)
            {
                dotNetVersion = new Version("4.8");
                return true;
            }
            if (releaseKey >= 528040)
            {
                dotNetVersion = new Version("4.8");
                return true;
            }
            if (releaseKey >= 461808)
            {
                dotNetVersion = new Version("4.7.2");
                return true;
            }
            if (releaseKey >= 461308)
            {
                dotNetVersion = new Version("4.7.1");
                return true;
            }
            if (releaseKey >= 460798)
            {
                dotNetVersion = new Version("4.7");
                return true;
            }
            if (releaseKey >= 394802)
            {
                dotNetVersion = new Version("4.6.2");
                return true;
            }
            if (releaseKey >= 394254)
            {
                dotNetVersion = new Version("4.6.1");
                return true;
            }
            if (releaseKey >= 393295)
            {
                dotNetVersion = new Version("4.6");
                return true;
            }
            if (releaseKey >= 379893)
            {
                dotNetVersion = new Version("4.5.2");
                return true;
            }
            if (releaseKey >= 378675)
            {
                dotNetVersion = new Version("4.5.1");
                return true;
            }
            if (releaseKey >= 378389)
            {
                dotNetVersion = new Version("4.5");
                return true;
            }
            dotNetVersion = null;
            return false;
        }

        /// <summary>
        /// Null or empty throws ArgumentOutOfRangeException, which AgentDeploy.UpdateServerAgent
        /// reaches when its version query failed. Any exception while parsing or checking, such as
        /// a single-part string that Version cannot parse, is traced and turned into false.
        /// </summary>
        public static bool IsVersionSupported(string versionString, SupportedAgentVersions sav)
        {
            if (string.IsNullOrEmpty(versionString))
                throw new ArgumentOutOfRangeException("currentVersion", versionString, null);
            try
            {
                var currentVersion = new Version(versionString);
                return IsVersionSupported(currentVersion, sav);
            }
            catch (Exception exception)
            {
                Tracer.TraceFormatInfo("Failed to convert version string '{0}'", exception);
            }
            return false;
        }

        /// <summary>
        /// This library's own file version is accepted regardless of sav. Otherwise the normalized
        /// ranges are tested in order with both bounds inclusive, and the first match returns true;
        /// a null sav, or one whose ranges were all discarded, gives false. Version compares
        /// component by component and treats a missing component as lower, so 1.2 sorts below
        /// 1.2.0.
        /// </summary>
        public static bool IsVersionSupported(Version checkVer, SupportedAgentVersions sav)
        {
            if (checkVer == null)
                throw new ArgumentNullException("checkVer");
            if (checkVer == new Version(Funcs.FileVersion.FileVersion))
            {
                Tracer.TraceFormatInfo("Version {0} is agent version that should be supported no matter what", checkVer);
                return true;
            }

            SupportedAgentVersions normalized = NormalizeSavVersions(sav);
            if (normalized != null)
            {
                foreach (AgentVersionRange avr in normalized.Versions)
                {
                    if (checkVer >= avr.MinVersion & checkVer <= avr.MaxVersion)
                    {
                        Tracer.TraceFormatInfo("Version {0} is within [{1}, {2}] versions range", checkVer, avr.MinVersion,
                                               avr.MaxVersion);
                        return true;
                    }
                }
            }

            Tracer.TraceFormatInfo("Version {0} is out of supported versions range", checkVer);
            return false;
        }

        /// <summary>
        /// Returns CheckSAV's new list, not the input, and traces each range that survived.
        /// </summary>
        private static SupportedAgentVersions NormalizeSavVersions(SupportedAgentVersions supportedVersions)
        {
            var checkedVersions = CheckSAV(supportedVersions);
            if (checkedVersions != null)
            {
                if (checkedVersions.Versions != null)
                {
                    foreach (AgentVersionRange av in checkedVersions.Versions)
                    {
                        if (av == null)
                            continue;

                        Tracer.TraceInfo(string.Format(
                                             "Supported Agent Versions are in [{0}, {1}] versions range after normalization",
                                             av.MinVersion, av.MaxVersion));
                    }
                }
            }
            return checkedVersions;
        }

        private static SupportedAgentVersions CheckSAV(SupportedAgentVersions supportedVersions)
        {
            if (supportedVersions == null)
                return null;

            var result = new SupportedAgentVersions();
            foreach (AgentVersionRange savi in supportedVersions.Versions)
            {
                if (savi.MaxVersion == null & savi.MinVersion == null)
                {
                    Tracer.TraceInfo("Supported Agent Versions range skipped due to both min and max versions are null");
                    continue;
                }
                if (savi.MaxVersion == null)
                {
                    savi.MaxVersion = new Version(Funcs.FileVersion.FileVersion);
                    if (savi.MinVersion > savi.MaxVersion)
                        Tracer.TraceFormatInfo(
                            "Supported Agent Versions range [{0}, {1}] check was skipped due to inconsistency of defined versions",
                            savi.MinVersion, savi.MaxVersion);
                    else
                    {
                        Tracer.TraceFormatInfo(
                            "Supported Agent Versions range [{0}, {1}] was normalized due to maximum version was not defined",
                            savi.MinVersion, savi.MaxVersion);
                        result.Versions.Add(savi);
                    }
                }
                else if (savi.MinVersion == null)
                {
                    savi.MinVersion = new Version(Funcs.FileVersion.FileVersion);
                    if (savi.MinVersion > savi.MaxVersion)
                        Tracer.TraceFormatInfo(
                            "Supported Agent Versions range [{0}, {1}] check was skipped due to inconsistency of defined versions",
                            savi.MinVersion, savi.MaxVersion);
                    else
                    {
                        Tracer.TraceFormatInfo(
                            "Supported Agent Versions range [{0}, {1}] was normalized due to mininum version was not defined",
                            savi.MinVersion, savi.MaxVersion);
                        result.Versions.Add(savi);
                    }
                }
                else if (savi.MinVersion > savi.MaxVersion)
                    Tracer.TraceFormatInfo(
                        "Supported Agent Versions range [{0}, {1}] check was skipped due to inconsistency of defined versions",
                        savi.MinVersion, savi.MaxVersion);
                else
                {
                    Tracer.TraceInfo(string.Format(
                                         "Supported Agent Versions range [{0}, {1}] is seems to be correct and was added to supported range list",
                                         savi.MinVersion, savi.MaxVersion));
                    result.Versions.Add(savi);
                }
            }

            return result;
        }
    }
}

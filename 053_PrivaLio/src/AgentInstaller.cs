/*
 * Installs or uninstalls an agent package on a remote machine through WMI. Initialize must run
 * first: it sets the verbose flag and the installer path. The path is taken as given or read from
 * the InstallLocation value of a key under HKEY_LOCAL_MACHINE. RemoteInstall and RemoteUnInstall
 * both go through QueryWmiInstallSoftware. That method copies the file into a local folder named
 * after the machine and connects to the machine's root\cimv2 namespace. It calls Win32_Product
 * Install with a text carrying the mode and turns the outcome into a message. An empty string
 * means success; any other text is the error.
 */
using System;
using System.Text;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Diagnostics;

namespace PrivaLio
{
    public static class AgentInstaller
    {
        /// <summary>
        /// Both static fields are set by Initialize and read by every later call, so the last
        /// Initialize wins.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static bool verbose = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static string pathToInstaller = string.Empty;

        /// <summary>
        /// Returns an empty string on success and "NOT FOUND" when the key is missing. Otherwise it
        /// returns the exception text, e.g. when InstallLocation is absent, GetValue returns null
        /// and ToString throws.
        /// </summary>
        public static string Initialize(string MsiPath, bool PathIsRegKeyValue, bool DetailedLog)
        {
            AgentInstaller.verbose = DetailedLog;
            if (!PathIsRegKeyValue)
            {
                AgentInstaller.pathToInstaller = MsiPath;
                return string.Empty;
            }
            try
            {
                RegistryKey buildnumber3Node = Registry.LocalMachine.OpenSubKey(MsiPath);
                if (buildnumber3Node != null)
                {
                    AgentInstaller.pathToInstaller = buildnumber3Node.GetValue("InstallLocation").ToString();
                    // A trailing backslash is added so the path ends as a directory, e.g.
                    // "C:\Agent" becomes "C:\Agent\".
                    if (!AgentInstaller.pathToInstaller.EndsWith("\\"))
                        AgentInstaller.pathToInstaller += "\\";
                    return string.Empty;
                }
                return "NOT FOUND";                
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        private static string GetPathToFile(string file, string fileRegistry)
        {
            string fileName = Path.GetFileName(file);
            // The folder is relative to the current working directory: file "C:\x\agent.msi" and
            // machine "PC1" give ".\PC1\agent.msi", and an existing copy there is overwritten.
            string str = ".\\" + fileRegistry + "\\";
            if (!Directory.Exists(str))
                Directory.CreateDirectory(str);
            string destFileName = str + Path.GetFileName(file);
            File.Copy(file, destFileName, true);            
            return destFileName;
        }

        private static string QueryWmiInstallSoftware(string remoteMachine, StringBuilder sb, bool InOrOut)
        {
            string str;
            string mode = "install";
            if (!InOrOut)
                mode = "uninstall";
            string logPrefix = "Debug info exception on WMI call for " + AgentInstaller.pathToInstaller + " on " + remoteMachine + ": ";
            try
            {
                string pathToAgentFile = string.Empty;
                try
                {
                    // Any failure while copying ends the call early and returns only the exception
                    // message.
                    pathToAgentFile = AgentInstaller.GetPathToFile(AgentInstaller.pathToInstaller, remoteMachine);
                }
                catch (Exception ex)
                {
                    if (AgentInstaller.verbose)
                        sb.AppendLine("Debug info exception on 'GetPathToFile(remoteMachine)' " + ex.ToString());
                    return ex.Message;
                }
                // Connects with impersonation and no explicit credentials, so the remote call runs
                // as the current user.
                ManagementScope managementScope = new ManagementScope(string.Format("\\\\{0}\\root\\cimv2", remoteMachine), null);
                ConnectionOptions connectionOptions1 = new ConnectionOptions();
                connectionOptions1.Impersonation = ImpersonationLevel.Impersonate;
                ConnectionOptions connectionOptions2 = connectionOptions1;
                managementScope.Options = connectionOptions2;
                managementScope.Connect();

                ManagementPath path = new ManagementPath("Win32_Product");
                ManagementClass managementClass = new ManagementClass(managementScope, path, null);
                ManagementBaseObject methodParameters = managementClass.GetMethodParameters("Install");
                // The mode, file path and machine go into one text placed in the AllUsers
                // parameter; this text is always logged, even without verbose.
                string str2 = "<" + mode + ">: path " + pathToAgentFile + ": <" + remoteMachine + ">";
                sb.AppendLine("CMD To WMI: " + str2);
                methodParameters["AllUsers"] = str2;
                ManagementBaseObject managementBaseObject = managementClass.InvokeMethod("Install", methodParameters, null);
                // The result is read from the returned object's __GENUS system property. 0 gives
                // an empty string, 2 and 3 give a resource text with the current user name, and 9
                // and 21 give their own texts. Any other value gives a formatted text containing
                // the number.
                switch ((uint)managementBaseObject.SystemProperties["__GENUS"].Value)
                {
                case 0:
                    if (AgentInstaller.verbose)
                        sb.AppendLine("Successful completion, reboot not required");
                    str = string.Empty;
                    break;
                case 2:
                case 3:
                    str = string.Format(MessageResources.GetResourceText1(), Environment.UserName);
                    break;
                case 9:
                    str = MessageResources.GetResourceText3();
                    break;
                case 21:
                    str = MessageResources.GetResourceText2();
                    break;
                default:
                    string text = string.Format(MessageResources.GetResourceText5(), (uint)managementBaseObject.SystemProperties["__GENUS"].Value);
                    if (AgentInstaller.verbose)
                        sb.AppendLine(text);
                    str = text;
                    break;
                }
            }
            catch (Exception ex)
            {
                COMException comException = ex as COMException;
                // This one COM error code maps to a resource message, and any other exception
                // returns its own message; with verbose on, the full exception is logged in both
                // cases.
                if (comException != null && comException.ErrorCode == -2147023174)
                {
                    if (AgentInstaller.verbose)
                        sb.AppendLine(logPrefix + ex.ToString());
                    str = MessageResources.GetResourceText4();
                }
                else
                {
                    if (AgentInstaller.verbose)
                        sb.AppendLine(logPrefix + ex.ToString());
                    str = ex.Message;
                }
            }
            return str;
        }

        /// <summary>
        /// Both entry points use the same WMI method; only the mode word in the parameter text
        /// differs.
        /// </summary>
        public static string RemoteInstall(string Machine, StringBuilder Log) => AgentInstaller.QueryWmiInstallSoftware(Machine, Log, true);

        public static string RemoteUnInstall(string Machine, StringBuilder Log) => AgentInstaller.QueryWmiInstallSoftware(Machine, Log, false);
    }
}

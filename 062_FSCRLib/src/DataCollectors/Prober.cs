/*
 * Decides what kind of file server a name refers to by probing it. ProbeServerType tries NetApp
 * first, then VNX (Celerra), and falls back to Windows when both probes fail. Each probe turns any
 * exception into a traced false, so a server that can't be reached is classed as Windows.
 */
using System;
using System.Net;
using System.Security.AccessControl;

using FSCRLib.TaskInfo;
using FSCRLib.NetAppFunctions.Common;

namespace FSCRLib.DataCollectors
{
    public static class Prober
    {
        public static bool IsNetAppFileServer(string serverName, NetworkCredential nc)
        {
            try
            {
                // check is netapp Filer (if communication with API wrapper goes well then 
                // OBJECTNAME FILER is registered on server)
                NaVerificator.DetectTransportType(serverName, nc);
                // Reaching this line means transport detection did not throw, which alone counts
                // as a NetApp server.
                return true;
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo(@"`{0}` is not a NetApp NAS.`{1}`", serverName, ex.Message);
                return false;
            }
        }

        public static bool IsCelerraFileServer(string serverName)
        {
            Microsoft.Win32.RegistryKey hklm = null;
            Microsoft.Win32.RegistryKey reg = null;
            try
            {
                // Reads the remote registry, so it needs access to the remote registry service of
                // that server.
                hklm = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, serverName);

                reg = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\EVENTLOG", Microsoft.Win32.RegistryKeyPermissionCheck.Default, RegistryRights.ExecuteKey);
                // Only a dependency list that contains NTFSControl counts as Celerra; a missing
                // value reads as an empty string and gives false.
                return (reg.GetValue(@"RegKeyDependencies", string.Empty).ToString().Contains(@"NTFSControl"));
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo(@"`{0}` is not a EMC VNX (Celerra) NAS. `{1}`", serverName, ex.Message);
                return false;
            }
            finally
            {
                // Both keys are closed whether the check succeeded or threw.
                if (hklm != null)
                    hklm.Close();
                if (reg != null)
                    reg.Close();
            }
        }
        
        
        
        public static ServerType ProbeServerType(string serverName, NetworkCredential nc)
        {
            if (IsNetAppFileServer(serverName, nc))
            {
                return ServerType.NetApp;
            }
            else if (IsCelerraFileServer(serverName))
            {
                return ServerType.Celerra;
            }
            else
            {
                return ServerType.Windows;
            }
        }
    }
}

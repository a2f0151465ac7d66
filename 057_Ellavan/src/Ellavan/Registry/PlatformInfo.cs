/*
 * Finds a Windows machine's OS version and its address width, on the local machine when the
 * computer name is null or empty and on a remote one otherwise. The public entry point takes the
 * registry route: it reads PROCESSOR_ARCHITECTURE from the Session Manager environment key, then
 * calls NetServerGetInfo at level 101 for the major and minor version. A WMI route instead queries
 * Win32_ComputerSystem and Win32_OperatingSystem. Either route ends in a PlatformInfo whose two
 * properties only the constructors set.
 */
using Microsoft.Win32;
using Ellavan.ServerAnalysis;
using System;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;

namespace Ellavan.Registry
{
    public class PlatformInfo
    {
        private PlatformInfo(ManagementBaseObject managementObjectOs,
                     ManagementBaseObject managementObjectCs)
        {
            // A Version value such as "6.1.7601" is cut at its last dot to "6.1", and the dots are
            // removed to give "61".
            string strVersion = managementObjectOs["Version"].ToString();
            strVersion = strVersion.Substring(0, strVersion.LastIndexOf('.')).Replace(".", string.Empty);
            Version = int.Parse(strVersion);
          // The WMI AddressWidth value is unboxed as a ushort, so it must arrive as that type.
          AddressWidth = (ushort)managementObjectCs["AddressWidth"];
        }

        public PlatformInfo(int ver,int addrWidth)
        {
            Version         = ver;
            AddressWidth    = addrWidth;
        }

        /// <summary>
        /// Returns the first object the query yields and throws InvalidDataException when it yields
        /// none.
        /// </summary>
        private static ManagementBaseObject GetComputerInfo(string computerName, string objClass)
        {
            using (var managementObjectSearcher = new ManagementObjectSearcher(new ManagementScope(computerName), new SelectQuery(objClass)))
            using (var managementObjectCollection = managementObjectSearcher.Get())
            {
                foreach (ManagementBaseObject managementObject in managementObjectCollection)
                    return managementObject;
            }

            throw new InvalidDataException();
        }

        public static PlatformInfo GetComputerPlatforom(string computerName)
        {
            return GetComputerPlatforomRegistry(computerName);
        }

        private static PlatformInfo GetComputerPlatforomWmi(string computerName)
        {
            // An empty or null name uses the local root\CIMV2 namespace; "srv" gives
            // \\srv\root\CIMV2.
            string strManagementScope = string.IsNullOrEmpty(computerName) ? "root\\CIMV2" : string.Format("\\\\{0}\\root\\CIMV2", computerName);
            using (var mangmentObjectCs = GetComputerInfo(strManagementScope, "Win32_ComputerSystem"))
            using (var mangmentObjectOs = GetComputerInfo(strManagementScope, "Win32_OperatingSystem"))
            {
                return new PlatformInfo(mangmentObjectOs, mangmentObjectCs);
            }
        }
        private static PlatformInfo GetComputerPlatforomRegistry(string computerName)
        {
            Microsoft.Win32.RegistryKey registryKey = null;
            Microsoft.Win32.RegistryKey registryKey2 = null;
            Object arch = null;
            try
            {
                if(string.IsNullOrEmpty(computerName))
                {
                    registryKey = Microsoft.Win32.Registry.LocalMachine;
                }
                else
                {
                    registryKey = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, computerName);
                }
                registryKey2 = registryKey.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment");
                if (registryKey2 == null)
                {
                    throw new Exception(Resources2.GetPrimaryText());
                }
                arch = registryKey2.GetValue("PROCESSOR_ARCHITECTURE");
                if (arch == null)
                {
                    throw new Exception(Resources2.GetSecondaryText());
                }
            }
            finally
            { 
                // The finally block closes both keys even when one of the throws above fires.
                if(registryKey2 != null)
                    registryKey2.Close();
                if(registryKey != null)
                    registryKey.Close();
            }

            IntPtr pInfo;
            // The status goes to ThrowWin32Error before the buffer in pInfo is read.
            NetApiNative.ThrowWin32Error(NetApiWrapper.NetServerGetInfo(computerName, 101, out pInfo));
            WorkstationInfo sInfo = (WorkstationInfo)Marshal.PtrToStructure(pInfo, typeof(WorkstationInfo));
            // PtrToStructure has already copied the data into sInfo, so the native buffer can be
            // freed before it is used.
            NetApiWrapper.NetApiBufferFree(pInfo);

            // Version joins the digits as text, so major 6 and minor 3 give 63. Only "AMD64", in
            // any letter case, gives a width of 64; any other architecture gives 32.
            return new PlatformInfo(
                int.Parse(sInfo.major_version.ToString() + sInfo.minor_version.ToString()),
                (string.Compare(arch.ToString(), "AMD64", true) == 0) ? 64 : 32);
        }

        public int Version
        {
            get; private set;
        }

        public int AddressWidth
        {
            get; private set;
        }

    }

}

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace PrivaLio.AgentsHelper
{
    /// <summary>
    /// Registration of a service with the service control manager of a computer.
    /// </summary>
    public static class ServiceInstallation
    {
        private const int ScManagerConnect = 0x0001;
        private const int Delete = 0x10000;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, int desiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr scManager, string serviceName, int desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DeleteService(IntPtr service);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr handle);

        public static bool ServiceIsRegistered(string serverName, string serviceName)
        {
            foreach (ServiceController service in ServiceController.GetServices(serverName))
            {
                if (string.Equals(service.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Marks the service for deletion; Win32Exception when the manager refuses.
        /// </summary>
        public static void UninstallService(string serverName, string serviceName)
        {
            IntPtr manager = OpenSCManager(serverName, null, ScManagerConnect);
            if (manager == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                IntPtr service = OpenService(manager, serviceName, Delete);
                if (service == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                try
                {
                    if (!DeleteService(service))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(manager);
            }
        }
    }
}

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SCMLib.ServiceManagement
{
    /// <summary>
    /// The Service Control Manager of a computer (the local one for a null name).
    /// </summary>
    public class ServiceHelper
    {
        public const int ErrorServiceExists = 1073;
        public const int ErrorDuplicateServiceName = 1078;

        private readonly string machineName;

        public ServiceHelper(string machineName)
        {
            this.machineName = machineName;
        }

        internal static SafeServiceHandle OpenManager(string machineName)
        {
            IntPtr handle = ServiceController.NativeMethods.OpenSCManager(machineName, null, ServiceController.SC_MANAGER_ALL_ACCESS);
            if (handle == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return new SafeServiceHandle(handle, true);
        }

        /// <summary>
        /// Registers a service that runs under the local system account.
        /// </summary>
        public Service CreateService(string serviceName, ServiceController.ServiceType serviceType,
            ServiceController.StartType startType, ServiceController.ErrorControl errorControl, string binaryPath)
        {
            using (SafeServiceHandle manager = OpenManager(machineName))
            {
                IntPtr handle = ServiceController.NativeMethods.CreateService(manager, serviceName, serviceName,
                    ServiceController.SERVICE_ALL_ACCESS, serviceType, startType, errorControl, binaryPath,
                    null, IntPtr.Zero, null, null, null);
                if (handle == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return new Service(new SafeServiceHandle(handle, true));
            }
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace SCMLib.ServiceManagement
{
    /// <summary>
    /// The Service Control Manager's types and calls (advapi32) the service wrappers use.
    /// </summary>
    public static class ServiceController
    {
        [Flags]
        public enum ServiceType : uint
        {
            KernelDriver = 0x00000001,
            FileSystemDriver = 0x00000002,
            Win32OwnProcess = 0x00000010,
            Win32ShareProcess = 0x00000020,
            InteractiveProcess = 0x00000100,
            NoChange = 0xFFFFFFFF
        }

        public enum StartType : uint
        {
            BootStart = 0,
            SystemStart = 1,
            AutoStart = 2,
            DemandStart = 3,
            Disabled = 4,
            NoChange = 0xFFFFFFFF
        }

        public enum ErrorControl : uint
        {
            ErrorIgnore = 0,
            ErrorNormal = 1,
            ErrorSevere = 2,
            ErrorCritical = 3,
            NoChange = 0xFFFFFFFF
        }

        /// <summary>
        /// The optional settings ChangeServiceConfig2 takes.
        /// </summary>
        public enum InfoLevel : uint
        {
            Description = 1,
            FailureActions = 2
        }

        public enum SCActionType
        {
            None = 0,
            Restart = 1,
            Reboot = 2,
            RunCommand = 3
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SCAction
        {
            public SCActionType ActionType;
            public uint Delay;
        }

        /// <summary>
        /// SERVICE_FAILURE_ACTIONS; lpsaActions holds cActions entries.
        /// </summary>
        public class ServiceFailureActions
        {
            public int dwResetPeriod;
            public string lpRebootMsg;
            public string lpCommand;
            public int cActions;
            public SCAction[] lpsaActions;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class ServiceDescription
        {
            public string lpDescription;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct NativeFailureActions
        {
            public int dwResetPeriod;
            public string lpRebootMsg;
            public string lpCommand;
            public int cActions;
            public IntPtr lpsaActions;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class QueryServiceConfig
        {
            public uint dwServiceType;
            public uint dwStartType;
            public uint dwErrorControl;
            public string lpBinaryPathName;
            public string lpLoadOrderGroup;
            public uint dwTagId;
            public string lpDependencies;
            public string lpServiceStartName;
            public string lpDisplayName;
        }

        internal const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
        internal const uint SERVICE_ALL_ACCESS = 0xF01FF;
        internal const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;

        internal static class NativeMethods
        {
            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern IntPtr CreateService(SafeServiceHandle scManager, string serviceName, string displayName,
                uint desiredAccess, ServiceType serviceType, StartType startType, ErrorControl errorControl,
                string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern IntPtr OpenService(SafeServiceHandle scManager, string serviceName, uint desiredAccess);

            [DllImport("advapi32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool DeleteService(SafeServiceHandle service);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool ChangeServiceConfig(SafeServiceHandle service, uint serviceType, uint startType, uint errorControl,
                string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password, string displayName);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool ChangeServiceConfig2(SafeServiceHandle service, InfoLevel infoLevel, IntPtr info);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool QueryServiceConfig(SafeServiceHandle service, IntPtr serviceConfig, int bufSize, out int bytesNeeded);

            [DllImport("advapi32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool CloseServiceHandle(IntPtr handle);
        }
    }
}

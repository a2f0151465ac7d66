using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SCMLib.ServiceManagement
{
    /// <summary>
    /// An open service of the Service Control Manager; every change goes straight to the SCM.
    /// </summary>
    public class Service : IDisposable
    {
        private readonly SafeServiceHandle handle;

        internal Service(SafeServiceHandle handle)
        {
            this.handle = handle;
        }

        public Service(string machineName, string serviceName)
        {
            using (SafeServiceHandle manager = ServiceHelper.OpenManager(machineName))
            {
                IntPtr h = ServiceController.NativeMethods.OpenService(manager, serviceName, ServiceController.SERVICE_ALL_ACCESS);
                if (h == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                handle = new SafeServiceHandle(h, true);
            }
        }

        public void DeleteService()
        {
            if (!ServiceController.NativeMethods.DeleteService(handle))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        public ServiceController.ServiceFailureActions FailureActions
        {
            set
            {
                int actionSize = Marshal.SizeOf(typeof(ServiceController.SCAction));
                SCActionArray actions = new SCActionArray(value.lpsaActions, actionSize);
                try
                {
                    var native = new ServiceController.NativeFailureActions
                    {
                        dwResetPeriod = value.dwResetPeriod,
                        lpRebootMsg = value.lpRebootMsg,
                        lpCommand = value.lpCommand,
                        cActions = value.cActions,
                        lpsaActions = actions.Pointer
                    };
                    SetOptionalParameters(ServiceController.InfoLevel.FailureActions, native);
                }
                finally
                {
                    actions.Free();
                }
            }
        }

        /// <summary>
        /// Sets one optional setting (description, failure actions) from its structure.
        /// </summary>
        public void SetOptionalParameters(ServiceController.InfoLevel level, object info)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(info));
            try
            {
                Marshal.StructureToPtr(info, ptr, false);
                bool ok = ServiceController.NativeMethods.ChangeServiceConfig2(handle, level, ptr);
                int error = Marshal.GetLastWin32Error();
                Marshal.DestroyStructure(ptr, info.GetType());
                if (!ok)
                    throw new Win32Exception(error);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public ServiceParameters2 Paramerters2
        {
            get
            {
                ServiceController.NativeMethods.QueryServiceConfig(handle, IntPtr.Zero, 0, out int needed);
                IntPtr buffer = Marshal.AllocHGlobal(needed);
                try
                {
                    if (!ServiceController.NativeMethods.QueryServiceConfig(handle, buffer, needed, out needed))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    var config = new ServiceController.QueryServiceConfig();
                    Marshal.PtrToStructure(buffer, config);
                    return new ServiceParameters2
                    {
                        ServiceType = (ServiceController.ServiceType)config.dwServiceType,
                        StartType = (ServiceController.StartType)config.dwStartType,
                        ErrorControl = (ServiceController.ErrorControl)config.dwErrorControl,
                        BinaryPath = config.lpBinaryPathName,
                        LoadOrderGroup = config.lpLoadOrderGroup,
                        Dependencies = config.lpDependencies,
                        ServiceStartName = config.lpServiceStartName,
                        DisplayName = config.lpDisplayName
                    };
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        public void SetParameters2(ServiceParameters2 parameters)
        {
            if (!ServiceController.NativeMethods.ChangeServiceConfig(handle, (uint)parameters.ServiceType, (uint)parameters.StartType,
                (uint)parameters.ErrorControl, parameters.BinaryPath, parameters.LoadOrderGroup, IntPtr.Zero,
                parameters.Dependencies, parameters.ServiceStartName, null, parameters.DisplayName))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        public void SetDisplayName(string displayName)
        {
            if (!ServiceController.NativeMethods.ChangeServiceConfig(handle, ServiceController.SERVICE_NO_CHANGE, ServiceController.SERVICE_NO_CHANGE,
                ServiceController.SERVICE_NO_CHANGE, null, null, IntPtr.Zero, null, null, null, displayName))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        public void Dispose()
        {
            handle.Dispose();
        }

        /// <summary>
        /// The failure actions laid out in unmanaged memory for the SCM.
        /// </summary>
        private sealed class SCActionArray
        {
            public readonly IntPtr Pointer;

            public SCActionArray(ServiceController.SCAction[] actions, int actionSize)
            {
                actions = actions ?? new ServiceController.SCAction[0];
                Pointer = Marshal.AllocHGlobal(actionSize * Math.Max(1, actions.Length));
                for (int i = 0; i < actions.Length; i++)
                    Marshal.StructureToPtr(actions[i], Pointer + i * actionSize, false);
            }

            public void Free()
            {
                Marshal.FreeHGlobal(Pointer);
            }
        }
    }
}

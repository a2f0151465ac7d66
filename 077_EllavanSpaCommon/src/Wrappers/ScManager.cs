/*
 * Opens a handle to the Windows service control manager, on the local computer when the machine
 * name is null, and uses it to create, look up, delete, open and list services through
 * NativeMethods calls. The handle lives in a ServiceHandle for the object's lifetime and is
 * released by Close or Dispose. Failed native calls become exceptions through Validation or
 * Win32Exception. Opened services are returned as WindowsService objects that receive the machine
 * name for their error messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;

namespace Ellavan.Spa.Common.Wrappers
{
    internal sealed class ScManager : IDisposable
    {
        /// <summary>
        /// Null for the local computer; kept only to pass on to WindowsService instances.
        /// </summary>
        private readonly string machineName;
        private readonly ServiceHandle handle;

        public ScManager(string machineName, NativeMethods.ScmAccessRights desiredAccess, params NativeMethods.ScmAccessRights[] otherDesiredAccess)
        {
            this.machineName = machineName;
            // OpenScManager checks the returned handle against IntPtr.Zero through Validation
            // before it is wrapped.
            this.handle = new ServiceHandle(OpenScManager(machineName, desiredAccess, otherDesiredAccess));
        }

        public static ScManager OpenLocal(NativeMethods.ScmAccessRights desiredAccess, params NativeMethods.ScmAccessRights[] otherDesiredAccess)
        {
            return new ScManager(null, desiredAccess, otherDesiredAccess);
        }

        public void CreateService(ServiceCreateParameters parameters)
        {
            // With FileName app.exe, Arguments ["-a", "b"] and the default quoting, the path
            // becomes "app.exe" -a b.
            var binaryPath = GetBinaryPath(parameters.FileName, parameters.Arguments, parameters.AddQuotesToFileName, parameters.AddQuotesToArguments);
            // Load order group and tag are passed as null and IntPtr.Zero; the dependency list is
            // converted to the double-null-terminated form, which is null when the list is empty.
            var handle = NativeMethods.CreateService(this.handle.GetHandle(), parameters.ServiceName, parameters.DisplayName,
                parameters.DesiredAccess, ServiceParametersConverter.GetServiceType(parameters.ServiceType), ServiceParametersConverter.GetStartMode(parameters.StartMode),
                parameters.ErrorControl, binaryPath, null, IntPtr.Zero,
                ServiceParametersConverter.GetNativeDependencies(parameters.Dependencies), parameters.UserName, parameters.Password);
            Validation.ThrowLastErrorIf(handle, IntPtr.Zero);

            // The new handle is wrapped so it is closed when the using block ends, whether or not
            // setting the description succeeds; the description needs a second native call because
            // CreateService has no parameter for it.
            using (var service = new WindowsService(handle, parameters.ServiceName, machineName))
            {
                if (!string.IsNullOrEmpty(parameters.Description))
                    service.SetDescription(parameters.Description);
            }
        }

        public bool ServiceExists(string serviceName)
        {
            const uint serviceQueryConfig = 0x0004;
            var service= NativeMethods.OpenService(this.handle.GetHandle(), serviceName, serviceQueryConfig);

            try
            {
                // Only a does-not-exist error means false; any other failure, such as missing
                // access rights, is raised as Win32Exception.
                if (service == IntPtr.Zero)
                {
                    var error = Marshal.GetLastWin32Error();
                    if (error == Win32ErrorCodes.ERROR_SERVICE_DOES_NOT_EXIST)
                        return false;
                    throw new Win32Exception(error);
                }
                
                return true;
            }
            finally
            {
                // The probe handle is closed on every path that opened one, including the path
                // that returns true.
                if (service != IntPtr.Zero)
                    NativeMethods.CloseServiceHandle(service);
            }
        }

        public void DeleteService(string serviceName)
        {
            // The handle is opened with only Delete access and is closed by the using block even
            // when DeleteService fails.
            using (var s = new ServiceHandle(OpenServiceHandle(serviceName, NativeMethods.ServiceAccessRights.Delete)))
            {
                if (!NativeMethods.DeleteService(s.GetHandle()))
                    Validation.ThrowLastError();
            }
        }

        public WindowsService OpenService(string serviceName, NativeMethods.ServiceAccessRights desiredAccess, params NativeMethods.ServiceAccessRights[] otherDesiredAccess)
        {
            // The caller owns the returned WindowsService and must dispose it to close the service
            // handle.
            return new WindowsService(OpenServiceHandle(serviceName, desiredAccess, otherDesiredAccess), serviceName, this.machineName);
        }

        public IEnumerable<ServiceStatusInfo> GetServices(ServiceType serviceType, NativeMethods.EnumServiceStates serviceStates)
        {
            var res = new List<ServiceStatusInfo>();
            var bytesNeeded = 0U;
            var servicesReturned = 0U;
            var resumeHandle = 0;
            var type = ServiceParametersConverter.GetServiceType(serviceType);
            // The first call passes no buffer and a size of 0 only to learn bytesNeeded; the
            // second call fills a buffer of that size.
            if (!NativeMethods.EnumServicesStatus(this.handle.GetHandle(), type, serviceStates, IntPtr.Zero, 0, out bytesNeeded, out servicesReturned, ref resumeHandle))
            {
                var model = typeof(NativeMethods.EnumServiceStatus);
                using (var mem = new DynamicMemory<HGlobalAllocator>((int)bytesNeeded))
                {
                    var buffer = mem.Handle;
                    if (!NativeMethods.EnumServicesStatus(this.handle.GetHandle(), type, serviceStates, buffer, bytesNeeded, out bytesNeeded, out servicesReturned, ref resumeHandle))
                        Validation.ThrowLastError();

                    var temp = buffer;
                    for (var i = 0u; i < servicesReturned; ++i)
                    {
                        var status = (NativeMethods.EnumServiceStatus)Marshal.PtrToStructure(temp, model);
                        res.Add(new ServiceStatusInfo() { ServiceName = status.ServiceName, DisplayName = status.DisplayName });
                        // Entries lie back to back in the buffer, so each step advances by the
                        // marshalled size of one EnumServiceStatus.
                        temp = new IntPtr(temp.ToInt64() + Marshal.SizeOf(model));
                    }
                }
            }
            else
            {
                Validation.ThrowLastError();
            }

            return res;
        }

        public void Close()
        {
            this.handle.Close();
        }

        public void Dispose()
        {
            this.handle.Dispose();
        }

        private IntPtr OpenServiceHandle(string serviceName, NativeMethods.ServiceAccessRights desiredAccess, params NativeMethods.ServiceAccessRights[] otherDesiredAccess)
        {
            var mask = Utils.BuildMask(desiredAccess, otherDesiredAccess);
            var native = NativeMethods.OpenService(this.handle.GetHandle(), serviceName, mask);
            Validation.ThrowLastErrorIf(native, IntPtr.Zero);
            return native;
        }

        private static IntPtr OpenScManager(string machineName, NativeMethods.ScmAccessRights rights, params NativeMethods.ScmAccessRights[] otherRights)
        {
            var mask = Utils.BuildMask(rights, otherRights);
            var handle = NativeMethods.OpenSCManager(machineName, null, mask);
            Validation.ThrowLastErrorIf(handle, IntPtr.Zero);
            return handle;
        }

        /// <summary>
        /// Joins the file name and the arguments with single spaces; a null argument list yields
        /// the file name alone, and quoting is applied to each item separately.
        /// </summary>
        private static string GetBinaryPath(string fileName, IEnumerable<string> args, bool addQuotesToFileName, bool addQuotes)
        {
            var res = new StringBuilder();
            AppendString(fileName, res, addQuotesToFileName);
            if (args != null)
            {
                foreach (var arg in args)
                {
                    res.Append(" ");
                    AppendString(arg, res, addQuotes);
                }
            }

            return res.ToString();
        }

        private static void AppendString(string str, StringBuilder dest, bool addQuotes)
        {
            if (addQuotes)
                dest.Append("\"");
            dest.Append(str);
            if (addQuotes)
                dest.Append("\"");
        }
    }

}

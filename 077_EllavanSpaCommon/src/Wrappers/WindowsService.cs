/*
 * Wraps one opened service handle and exposes control and configuration of that service, plus
 * polling until a requested status is reached. Every operation calls NativeMethods with the handle
 * and turns a failed call into an exception. Configuration reads go through
 * GetServiceConfiguration, which first asks for the needed buffer size, then reads and copies the
 * data out before the buffer is released. The service and machine names are used only to build
 * error messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Ellavan.Spa.Common.Properties;

namespace Ellavan.Spa.Common.Wrappers
{
    internal sealed class WindowsService : IDisposable
    {
        /// <summary>
        /// Passed for the type, start and error-control fields that a ChangeServiceConfig call
        /// should leave as they are.
        /// </summary>
        private const uint ServiceNoChange = uint.MaxValue;

        private readonly ServiceHandle serviceHandle;
        private readonly string serviceName;
        private readonly string machineName;
        public WindowsService(IntPtr serviceHandle, string serviceName, string machineName)
        {
            // The raw handle is taken over by a ServiceHandle, which Close and Dispose release.
            this.serviceHandle = new ServiceHandle(serviceHandle);
            this.machineName = machineName;
            this.serviceName = serviceName;
        }

        public void Start()
        {
            // An empty array, not null, because Start(string[]) rejects null.
            Start(new string[0]);
        }

        public void Start(string[] args)
        {
            ValidateServiceArguments(args);
            if (!NativeMethods.StartService(GetServiceHandle(), args.Length, args))
            {
                // The parameterless Win32Exception reads the last Win32 error, so it is created
                // right after the failing call, before anything else can overwrite that error.
                var ex = new Win32Exception();
                // A service that is already running counts as started, so calling Start twice does
                // not throw.
                if (ex.NativeErrorCode == Win32ErrorCodes.ERROR_SERVICE_ALREADY_RUNNING)
                    return;
                // The machine-specific message is chosen only when a machine name was given; the
                // Win32 error is kept as the inner exception.
                throw new InvalidOperationException(string.IsNullOrEmpty(machineName) ?
                    string.Format(CultureInfo.CurrentCulture, Resources.CannotStartService, serviceName) :
                    string.Format(CultureInfo.CurrentCulture, Resources.CannotStartServiceOnComputer, serviceName, machineName), ex);
            }
        }

        public void Stop()
        {
            var status = new NativeMethods.ServiceStatus();
            // Only sends the stop control and returns; waiting for Stopped is left to
            // WaitForStatus.
            if (!NativeMethods.ControlService(GetServiceHandle(), NativeMethods.ServiceControl.Stop, ref status))
            {
                var ex = new Win32Exception();
                throw new InvalidOperationException(string.IsNullOrEmpty(machineName) ?
                    string.Format(CultureInfo.CurrentCulture, Resources.CannotStopService, serviceName) :
                    string.Format(CultureInfo.CurrentCulture, Resources.CannotStopServiceOnComputer, serviceName, machineName), ex);
            }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                var status = GetServiceStatus();
                return ServiceParametersConverter.GetStatus(status.dwCurrentState);
            }
        }

        public ServiceStartMode StartMode
        {
            get
            {
                // Each read queries the whole configuration again; nothing is cached between
                // calls.
                var info = GetServiceConfiguration(this.GetServiceHandle());
                return ServiceParametersConverter.GetStartMode(info.StartType);
            }

            set
            {
                var target = ServiceParametersConverter.GetStartMode(value);
                // Only the start type is changed; the other numeric fields get ServiceNoChange and
                // the string and pointer fields get null or zero.
                if (!NativeMethods.ChangeServiceConfig(GetServiceHandle(), ServiceNoChange, (uint)target, ServiceNoChange, null, null, IntPtr.Zero, null, null, null, null))
                    Validation.ThrowLastError();
            }
        }

        public string BinaryPath
        {
            get
            {
                var info = GetServiceConfiguration(this.GetServiceHandle());
                return info.BinaryPathName;
            }
        }

        public string Account
        {
            get
            {
                var info = GetServiceConfiguration(this.GetServiceHandle());
                return info.ServiceStartName;
            }
        }

        public void SetDescription(string description)
        {
            var model = new NativeMethods.ServiceDescription() { Description = description };
            using (var m = new DynamicMemory<HGlobalAllocator>(Marshal.SizeOf(model)))
            {
                // The memory block was just allocated and holds no earlier structure, so there is
                // nothing to free and fDeleteOld is false.
                Marshal.StructureToPtr(model, m.Handle, false);
                if (!NativeMethods.ChangeServiceConfig2(this.serviceHandle.GetHandle(), NativeMethods.ServiceConfigInfoLevel.Description, m.Handle))
                    Validation.ThrowLastError();
            }
        }

        public IEnumerable<string> Dependencies
        {
            get
            {
                var info = GetServiceConfiguration(this.GetServiceHandle());
                return ServiceParametersConverter.GetDependencies(info.Dependencies);
            }

            set
            {
                if (!NativeMethods.ChangeServiceConfig(this.GetServiceHandle(), ServiceNoChange, ServiceNoChange, ServiceNoChange, null, null, IntPtr.Zero, ServiceParametersConverter.GetNativeDependencies(value), null, null, null))
                    Validation.ThrowLastError();
            }
        }

        public void ChangeCredentials(string account, string password)
        {
            if (!NativeMethods.ChangeServiceConfig(this.GetServiceHandle(), ServiceNoChange, ServiceNoChange, ServiceNoChange, null, null, IntPtr.Zero, null, account, password, null))
                Validation.ThrowLastError();
        }

        public void WaitForStatus(ServiceControllerStatus status)
        {
            // -1 is Timeout.Infinite, so this overload waits with no time limit.
            WaitForStatus(status, -1);
        }

        public void WaitForStatus(ServiceControllerStatus status, int timeout)
        {
            var start = Environment.TickCount;
            var elapsedStart = start;

            var target = ServiceParametersConverter.GetStatus(status);
            var st = this.GetServiceStatus();
            while (st.dwCurrentState != target)
            {
                var origCheckPoint = st.dwCheckPoint;
                var waitHint = st.dwWaitHint;
                // Elapsed time is taken from the previous check, so the first sleep sees 0.
                // GetWaitHint caps the sleep at 250 ms, so the checkpoint test below applies only
                // when the wait hint is at most 250 ms and there was time left for a full hint.
                var sleepTime = WindowsService.GetWaitHint(waitHint, timeout, elapsedStart - start);

                Thread.Sleep(sleepTime);

                st = GetServiceStatus();

                // Checked before the timeout so that reaching the target during the last sleep is
                // not reported as a timeout.
                if (st.dwCurrentState == target)
                    break;

                elapsedStart = Environment.TickCount;
                WindowsService.CheckTimeout(timeout, elapsedStart - start);


                // when our wait hint is greater the zero, the wait hint 
                // should provide an indication of when the pending 
                // operation will complete.
                if (waitHint > 0 && sleepTime >= waitHint)
                {
                    // If the checkpoint has gone back we are 
                    // stuck in a pending state 
                    if (st.dwCheckPoint < origCheckPoint)
                        throw new Win32Exception(Win32ErrorCodes.ERROR_SERVICE_REQUEST_TIMEOUT);
                }
            }
        }

        private static void ValidateServiceArguments(IEnumerable<string> args)
        {
            if (args == null)
                throw new ArgumentNullException("args");
            // Each element is checked, so a single null argument rejects the whole call before
            // anything reaches the service.
            if (args.Any(arg => arg == null))
                throw new ArgumentNullException("args", Resources.ServiceArgsCannotBeNull);
        }

        private static uint GetServiceConfigurationSize(IntPtr handle)
        {
            uint res = 0;
            // Called with no buffer only to learn the required size; failure with
            // ERROR_INSUFFICIENT_BUFFER is the expected outcome, and any other error is thrown.
            if (!NativeMethods.QueryServiceConfig(handle, IntPtr.Zero, 0, out res))
            {
                var lastError = Marshal.GetLastWin32Error();
                if (lastError != Win32ErrorCodes.ERROR_INSUFFICIENT_BUFFER)
                    throw new Win32Exception(lastError);
            }
            else
            {
                res = 0;
            }

            return res;
        }

        internal static NativeMethods.ServiceConfiguration GetServiceConfiguration(IntPtr handle)
        {
            using (var mem = new DynamicMemory<HGlobalAllocator>((int)WindowsService.GetServiceConfigurationSize(handle)))
            {
                var size = 0U;
                if (!NativeMethods.QueryServiceConfig(handle, mem.Handle, (uint)mem.Size, out size))
                    Validation.ThrowLastError();
                var info = new NativeMethods.ServiceConfiguration2();
                // This PtrToStructure overload fills an existing object, so ServiceConfiguration2
                // has to be a class with a defined layout.
                Marshal.PtrToStructure(mem.Handle, info);
                // The dependency strings are copied into managed memory here, inside the using
                // block, before the unmanaged buffer is released.
                return new NativeMethods.ServiceConfiguration()
                {
                    ServiceType = info.ServiceType,
                    StartType = info.StartType,
                    ErrorControl = info.ErrorControl,
                    BinaryPathName = info.BinaryPathName,
                    LoadOrderGroup = info.LoadOrderGroup,
                    TagID = info.TagID,
                    Dependencies = DoublyNullTerminatedToString(info.Dependencies),
                    ServiceStartName = info.ServiceStartName,
                    DisplayName = info.DisplayName
                };
            }
        }

        /// <summary>
        /// Walks consecutive UTF-16 strings until it reaches an empty one, advancing (length + 1) *
        /// 2 bytes each step. For memory holding A, null, B, C, null, null, it reads A, moves 4
        /// bytes, reads BC, moves 6 bytes, reads an empty string and returns A\0BC\0\0.
        /// </summary>
        private static string DoublyNullTerminatedToString(IntPtr source)
        {
            // A zero pointer gives null, which GetDependencies turns into an empty sequence.
            if (source == IntPtr.Zero)
                return null;
            var sb = new StringBuilder();
            while (true)
            {
                var str = Marshal.PtrToStringUni(source);
                if (string.IsNullOrEmpty(str))
                    break;
                sb.Append(str);
                sb.Append('\0');
                source = new IntPtr(source.ToInt64() + ((str.Length + 1) * 2));
            }

            sb.Append('\0');
            return sb.ToString();
        }

        private NativeMethods.ServiceStatus GetServiceStatus()
        {
            var status = new NativeMethods.ServiceStatus();
            if (NativeMethods.QueryServiceStatus(GetServiceHandle(), ref status) == 0)
                Validation.ThrowLastError();
            return status;
        }

        private static void CheckTimeout(int timeout, int elapsedTime)
        {
            if (timeout != Timeout.Infinite)
            {
                // A negative elapsed time is treated as expired, the same as one past the limit.
                if (elapsedTime < 0 || elapsedTime > timeout)
                    throw new System.ServiceProcess.TimeoutException("Time out has expired and the operation has not been completed.");
            }
        }

        private static int GetWaitHint(int waitHint, int timeout, int elapsedTime)
        {
            // Polls every 250 ms by default, or sooner when the service's wait hint is shorter.
            // Example: hint 3000, timeout 1000 and elapsed 900 give min(3000, 250) = 250, then
            // min(250, 100) = 100.
            var sleepTime = 250;
            if (waitHint > 0)
            {
                sleepTime = Math.Min(waitHint, 250);
            }

            if (timeout != Timeout.Infinite)
            {
                var remainingTime = timeout - elapsedTime;
                // Clamped to 0 so Thread.Sleep never receives a negative value once the limit has
                // passed.
                if (remainingTime < 0)
                    remainingTime = 0;

                sleepTime = Math.Min(sleepTime, remainingTime);
            }

            return sleepTime;
        }

        public void Close()
        {
            this.serviceHandle.Close();
        }

        public void Dispose()
        {
            this.serviceHandle.Dispose();
        }

        private IntPtr GetServiceHandle()
        {
            return this.serviceHandle.GetHandle();
        }
    }
}

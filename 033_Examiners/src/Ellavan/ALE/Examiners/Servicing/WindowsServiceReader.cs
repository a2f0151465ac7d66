/*
 * Opens the service control manager of one computer and turns its Win32 services, active and
 * inactive alike, into Service items whose start type and log-on account come from each service's
 * own configuration. The constructor opens the manager handle that every later call shares.
 * GetAllItems asks EnumServicesStatus for the buffer size, fills an unmanaged buffer with a second
 * call, and walks the entry array through GetService. GetService opens each service only long
 * enough to read its configuration. GetAllItems is an iterator, so nothing is read until the
 * sequence is enumerated, and Dispose closes the shared handle, so enumeration has to finish
 * before Dispose is called.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Services.API.Queries.Common;

namespace Ellavan.ALE.Examiners.Servicing
{
    internal class WindowsServiceReader : IItemsReader<Service>, IDisposable
    {
        /// <summary>
        /// Opened with connect and enumerate rights only; each service is opened separately with
        /// its own query rights in GetServiceHandle.
        /// </summary>
        private readonly IntPtr _serviceManager;
        /// <summary>
        /// Log-friendly computer name, used both in debug lines and to format every failure
        /// message.
        /// </summary>
        private readonly string _computerName;

        public WindowsServiceReader(Computer computer)
        {
            _computerName = computer.GetLogName();

            Logger.Debug("Getting services list for computer " + _computerName + "...");

            // "ServicesActive" names the active services database on the host given by
            // computer.HostName.
            _serviceManager = NativeServiceMethods.OpenSCManager(
                computer.HostName,
                "ServicesActive",
                AccessRights.SC_MANAGER_CONNECT | AccessRights.SC_MANAGER_ENUMERATE_SERVICE);

            // The check comes straight after OpenSCManager, so the last Win32 error it reads still
            // belongs to that call.
            Utils.ThrowForLastWin32Error(
                _serviceManager != IntPtr.Zero,
                Resources2.GetFailureMessage().AsFormat(_computerName));
        }

        /// <inheritdoc />
        public IEnumerable<Service> GetAllItems()
        {
            // Filled by the first call with the byte count that the full entry array needs.
            var dwBytesNeeded = 0;
            var servicesReturned = 0;
            // Zero starts the enumeration at the first service, and the second call continues from
            // whatever the first call left here.
            var resumeHandle = 0;

            // A null buffer of size zero makes this a sizing call; only when it returns false does
            // the method go on to allocate a buffer.
            if (NativeServiceMethods.EnumServicesStatus(
                _serviceManager,
                ServiceType.SERVICE_WIN32,
                ServiceStateFilter.SERVICE_ACTIVE | ServiceStateFilter.SERVICE_INACTIVE,
                IntPtr.Zero,
                0,
                ref dwBytesNeeded,
                ref servicesReturned,
                ref resumeHandle))
            {
                Utils.ThrowForLastWin32Error(Resources2.GetFailureMessage().AsFormat(_computerName));

                yield break;
            }

            var buffer = Marshal.AllocHGlobal(dwBytesNeeded);

            try
            {
                // dwBytesNeeded is both the buffer size passed in and an output, so after a
                // success it no longer holds the allocation size.
                var result = NativeServiceMethods.EnumServicesStatus(
                    _serviceManager,
                    ServiceType.SERVICE_WIN32,
                    ServiceStateFilter.SERVICE_ACTIVE | ServiceStateFilter.SERVICE_INACTIVE,
                    buffer,
                    dwBytesNeeded,
                    ref dwBytesNeeded,
                    ref servicesReturned,
                    ref resumeHandle);

                Utils.ThrowForLastWin32Error(result, Resources2.GetFailureMessage().AsFormat(_computerName));

                // Read cursor as a raw address; GetService moves it forward by one entry on each
                // call.
                var offset = buffer.ToInt64();

                // Stride between entries. The strings that the entries point to sit in the same
                // buffer, so it is freed only after every entry has been read.
                var pointerOffset = Marshal.SizeOf(typeof(ServiceStatusEntry));

                for (var i = 0; i < servicesReturned; i++)
                {
                    // The finally below runs when the loop ends or when a consumer disposes the
                    // enumerator early, for example by breaking out of a foreach.
                    yield return GetService(ref offset, pointerOffset);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public void Dispose()
        {
            Logger.Debug("Getting services list for computer " + _computerName + " done.");

            if (_serviceManager != IntPtr.Zero)
            {
                Utils.LogExceptionForLastWin32Error(
                    NativeServiceMethods.CloseServiceHandle(_serviceManager),
                    "Getting services list for computer " + _computerName + " failed.");
            }

            GC.SuppressFinalize(this);
        }

        #region Private

        /// <summary>
        /// Reads the entry at ptr and moves ptr forward by offset. With stride S, the i-th call
        /// reads buffer + i*S.
        /// </summary>
        private Service GetService(ref long ptr, int offset)
        {
            var status = (ServiceStatusEntry)Marshal
                .PtrToStructure(new IntPtr(ptr), typeof(ServiceStatusEntry));

            ptr += offset;

            var serviceHandle = GetServiceHandle(_serviceManager, status);
            var serviceConfig = GetServiceConfig(serviceHandle);

            // CurrentState is cast straight from the native int. StartType goes from UInt32
            // through int, so native 2 becomes AutoStart.
            var service = new Service
            {
                DisplayName = status.DisplayName,
                ServiceName = status.ServiceName,
                LogOnUserName = serviceConfig.ServiceStartName,
                CurrentState = (ServiceState)status.ServiceStatus.CurrentState,
                StartType = (StartType)(int)serviceConfig.StartType
            };

            NativeServiceMethods.CloseServiceHandle(serviceHandle);

            return service;
        }

        private IntPtr GetServiceHandle(IntPtr serviceManager, ServiceStatusEntry status)
        {
            var result = NativeServiceMethods.OpenService(
                serviceManager,
                status.ServiceName,
                AccessRights.SERVICE_QUERY_CONFIG);

            Utils.ThrowForLastWin32Error(
                result != IntPtr.Zero,
                Resources2.GetFailureMessage().AsFormat(_computerName));

            return result;
        }

        /// <summary>
        /// Starts with a buffer only as big as the managed struct, which leaves no room for the
        /// config strings. When the first query returns false it reports the real size, and the
        /// buffer is reallocated and queried again. The finally frees whichever buffer configPtr
        /// points at by then.
        /// </summary>
        private ServiceConfig GetServiceConfig(IntPtr serviceHandle)
        {
            var serviceConfig = default(ServiceConfig);
            var bytesNeeded = Marshal.SizeOf(serviceConfig);
            var configPtr = Marshal.AllocHGlobal(bytesNeeded);

            try
            {
                if (!NativeServiceMethods.QueryServiceConfig(serviceHandle, configPtr, bytesNeeded, out bytesNeeded))
                {
                    Marshal.FreeHGlobal(configPtr);

                    configPtr = Marshal.AllocHGlobal(bytesNeeded);

                    Utils.ThrowForHR(
                        NativeServiceMethods.QueryServiceConfig(serviceHandle, configPtr, bytesNeeded, out bytesNeeded),
                        Resources2.GetFailureMessage().AsFormat(_computerName));
                }

                // PtrToStructure copies the LPWStr fields into managed strings, so they stay valid
                // after the buffer is freed.
                serviceConfig = (ServiceConfig)Marshal
                    .PtrToStructure(configPtr, typeof(ServiceConfig));
            }
            finally
            {
                Marshal.FreeHGlobal(configPtr);
            }

            return serviceConfig;
        }

        #endregion
    }
}

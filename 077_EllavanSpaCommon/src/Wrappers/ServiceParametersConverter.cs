/*
 * Translates between System.ServiceProcess enums and the NativeMethods equivalents used in the
 * native service calls. It also converts between a list of service names and the
 * double-null-terminated string the native calls take for dependencies. Each enum mapping is an
 * exact switch, and any value without a case throws ArgumentOutOfRangeException with a message
 * from Resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using Ellavan.Spa.Common.Properties;

namespace Ellavan.Spa.Common.Wrappers
{
    internal static class ServiceParametersConverter
    {
        /// <summary>
        /// Only Automatic, Manual and Disabled are accepted; every other managed value reaches the
        /// default branch and throws.
        /// </summary>
        public static NativeMethods.ServiceStartMode GetStartMode(ServiceStartMode startMode)
        {
            switch (startMode)
            {
                case ServiceStartMode.Automatic:
                    return NativeMethods.ServiceStartMode.AutoStart;
                case ServiceStartMode.Manual:
                    return NativeMethods.ServiceStartMode.DemandStart;
                case ServiceStartMode.Disabled:
                    return NativeMethods.ServiceStartMode.Disabled;
                default:
                    throw new ArgumentOutOfRangeException("startMode", Resources.InvalidServiceStartMode);
            }
        }

        /// <summary>
        /// The reverse mapping loses detail: BootStart, SystemStart and AutoStart all become
        /// Automatic, so reading a boot-start service's mode and writing it back through the other
        /// overload stores AutoStart.
        /// </summary>
        public static ServiceStartMode GetStartMode(NativeMethods.ServiceStartMode startMode)
        {
            switch (startMode)
            {
                case NativeMethods.ServiceStartMode.BootStart:
                case NativeMethods.ServiceStartMode.SystemStart:
                case NativeMethods.ServiceStartMode.AutoStart:
                    return ServiceStartMode.Automatic;
                case NativeMethods.ServiceStartMode.DemandStart:
                    return ServiceStartMode.Manual;
                case NativeMethods.ServiceStartMode.Disabled:
                    return ServiceStartMode.Disabled;
                default:
                    throw new ArgumentOutOfRangeException("startMode", Resources.InvalidServiceStartMode);
            }
        }

        /// <summary>
        /// Values are matched exactly, so a combination of flags, such as Win32OwnProcess together
        /// with InteractiveProcess, matches no case and throws.
        /// </summary>
        public static NativeMethods.ServiceType GetServiceType(ServiceType serviceType)
        {
            switch (serviceType)
            {
                case System.ServiceProcess.ServiceType.KernelDriver:
                    return NativeMethods.ServiceType.KernelDriver;
                case System.ServiceProcess.ServiceType.FileSystemDriver:
                    return NativeMethods.ServiceType.FileSystemDriver;
                case System.ServiceProcess.ServiceType.Adapter:
                    return NativeMethods.ServiceType.Adapter;
                case System.ServiceProcess.ServiceType.RecognizerDriver:
                    return NativeMethods.ServiceType.RecognizerDriver;
                case System.ServiceProcess.ServiceType.Win32OwnProcess:
                    return NativeMethods.ServiceType.Win32OwnProcess;
                case System.ServiceProcess.ServiceType.Win32ShareProcess:
                    return NativeMethods.ServiceType.Win32ShareProcess;
                case System.ServiceProcess.ServiceType.InteractiveProcess:
                    return NativeMethods.ServiceType.InteractiveProcess;
                default:
                    throw new ArgumentOutOfRangeException("serviceType", Resources.InvalidServiceType_);
            }
        }

        /// <summary>
        /// The seven controller states map one to one onto the native states, and the overload
        /// below is the exact inverse.
        /// </summary>
        public static NativeMethods.ServiceState GetStatus(ServiceControllerStatus status)
        {
            switch (status)
            {
                case ServiceControllerStatus.Stopped:
                    return NativeMethods.ServiceState.Stopped;
                case ServiceControllerStatus.StartPending:
                    return NativeMethods.ServiceState.StartPending;
                case ServiceControllerStatus.StopPending:
                    return NativeMethods.ServiceState.StopPending;
                case ServiceControllerStatus.Running:
                    return NativeMethods.ServiceState.Running;
                case ServiceControllerStatus.ContinuePending:
                    return NativeMethods.ServiceState.ContinuePending;
                case ServiceControllerStatus.PausePending:
                    return NativeMethods.ServiceState.PausePending;
                case ServiceControllerStatus.Paused:
                    return NativeMethods.ServiceState.Paused;
                default:
                    throw new ArgumentOutOfRangeException("status", Resources.InvalidServiceStatus);
            }
        }

        /// <summary>
        /// Any state outside the seven known ones throws, which also makes WindowsService.Status
        /// throw for such a state.
        /// </summary>
        public static ServiceControllerStatus GetStatus(NativeMethods.ServiceState status)
        {
            switch (status)
            {
                case NativeMethods.ServiceState.Stopped:
                    return ServiceControllerStatus.Stopped;
                case NativeMethods.ServiceState.StartPending:
                    return ServiceControllerStatus.StartPending;
                case NativeMethods.ServiceState.StopPending:
                    return ServiceControllerStatus.StopPending;
                case NativeMethods.ServiceState.Running:
                    return ServiceControllerStatus.Running;
                case NativeMethods.ServiceState.ContinuePending:
                    return ServiceControllerStatus.ContinuePending;
                case NativeMethods.ServiceState.PausePending:
                    return ServiceControllerStatus.PausePending;
                case NativeMethods.ServiceState.Paused:
                    return ServiceControllerStatus.Paused;
                default:
                    throw new ArgumentOutOfRangeException("status", Resources.InvalidServiceStatus);
            }
        }

        /// <summary>
        /// The builder is created lazily, so an empty sequence returns null rather than an empty
        /// string. Example: ["A", "B"] gives A\0B\0\0.
        /// </summary>
        public static string GetNativeDependencies(IEnumerable<string> source)
        {
            // Stays null unless at least one item is enumerated.
            string res = null;
            StringBuilder buffer = null;
            foreach (var item in source)
            {
                if (buffer == null)
                    buffer = new StringBuilder(); 
                buffer.Append(item);
                // Each name ends with its own null character.
                buffer.Append('\0');
            }

            if (buffer != null)
            {
                // The extra null after the last name marks the end of the list, giving the double
                // terminator.
                buffer.Append('\0');
                res = buffer.ToString();
            }

            return res;
        }

        /// <summary>
        /// Inverse of GetNativeDependencies: null or empty input gives an empty sequence, and the
        /// empty pieces produced by the terminators are dropped, so A\0B\0\0 yields A and B. The
        /// result is materialized as a list.
        /// </summary>
        public static IEnumerable<string> GetDependencies(string source)
        {
            if (string.IsNullOrEmpty(source))
                return Enumerable.Empty<string>();

            return source.Split('\0').Where(i => !string.IsNullOrEmpty(i)).ToList();
        }
    }
}

/*
 * Collects usage-statistics flags for a local or remote Windows machine by probing WMI, the
 * service list and the registry. UsageStatisticsDataProvider runs each probe through DetectFlag,
 * which adds a fixed flag name when the probe returns true and traces and skips the probe when it
 * throws. It then appends an "OS"-prefixed operating-system caption. VirtualMachineDetector is
 * built along with the provider, connects a CIMV2 scope up front, and tests computer-system
 * properties and service image paths for virtual-machine markers. WMIHelper builds management
 * scopes and runs SELECT queries whose failures become null, default or empty results rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.ServiceProcess;

using Microsoft.Win32;

using SCMLib.Impersonation;

namespace SCMLib.UsageStatistics
{
    /// <summary>
    /// Turns probes of one server into a list of short string flags. Every probe uses the server
    /// name, credential and local-host result fixed at construction.
    /// </summary>
    public class UsageStatisticsDataProvider
    {
        /// <summary>
        /// WMI namespace, class and property names are concatenated into the SELECT text of the
        /// queries below, so they must be valid WQL identifiers.
        /// </summary>
        public const string CIMV2Namespace = @"ROOT\CIMV2";

        public const string ClassNameComputerSystem = "Win32_ComputerSystem";
        public const string PropertyRoles = "Roles";
        public const string PropertyDomainRole = "DomainRole";

        public const string ClassNameOperatingSystem = "Win32_OperatingSystem";
        public const string PropertyCaption = "Caption";

        public const string ClassNameService = "Win32_Service";
        public const string PropertyName = "Name";
        public const string DHCPServerServiceName = "DHCPServer";

        public const string HyperVNamespace = @"ROOT\virtualization";
        public const string HyperVNamespaceV2 = @"ROOT\virtualization\v2";

        public const string DNSNamespace = @"ROOT\MicrosoftDNS";

        /// <summary>
        /// These strings are the values placed in the list returned by GetActiveFlags. "AD" is also
        /// the exact value DetectAD looks for among the computer's roles.
        /// </summary>
        private const string FlagActiveDirectory = "AD";
        private const string FlagVirtualMachine = "WinServer";
        private const string FlagDHCP = "DHCP";
        private const string FlagDNS = "DNS";
        private const string FlagCertAuth = "CertAuth";
        private const string FlagHyperV = "HyperV";
        private const string FlagOSPrefix = "OS";

        private static string[] s_allFlags = { FlagActiveDirectory, FlagVirtualMachine, FlagDHCP, FlagDNS, FlagCertAuth, FlagHyperV };
        /// <summary>
        /// GetOSFlag matches these captions by substring. A match reports the listed caption
        /// instead of the full caption the server returned.
        /// </summary>
        private static string[] PolicyUnsupportedPlatformCaptions = new string[] { "Microsoft Windows XP Home Edition", "Microsoft Windows XP Professional", "Microsoft Windows Vista Home Basic", "Microsoft Windows Vista Home Premium", "Microsoft Windows Vista Ultimate", "Microsoft Windows XP Starter Edition", "Microsoft Windows Vista Starter" };

        /// <summary>
        /// Created once in the constructor, so its CIMV2 connection is opened when the provider is
        /// built, not when flags are requested.
        /// </summary>
        private readonly VirtualMachineDetector _vmDetector;

        private string m_serverName;

        private NetworkCredential m_credential;

        /// <summary>
        /// Computed once and passed to every WMI call. When it is true, the scope uses the current
        /// process identity instead of the supplied credential.
        /// </summary>
        private bool m_isLocalHost;

        /// <summary>
        /// Performs the local-host check and the detector's WMI connection immediately, so
        /// construction can block on network calls. A failed detector connection is traced and
        /// leaves that detector's scope null.
        /// </summary>
        public UsageStatisticsDataProvider(string serverName, NetworkCredential credential)
        {
            m_serverName = serverName;
            m_credential = credential;
            m_isLocalHost = ServerAnalysis.ServerHelper.CheckWmiLocalHost(serverName, credential);

            _vmDetector = new VirtualMachineDetector(serverName, credential, m_isLocalHost);
        }

        /// <summary>
        /// Runs the probes in a fixed order, so flags appear as WinServer, AD, DHCP, DNS, CertAuth,
        /// HyperV, keeping only those that passed, followed by the OS flag if one was found. A
        /// probe that throws adds nothing. For example, a guest whose computer-system caption
        /// contains "virtual machine" and that runs CertSvc yields ["WinServer", "CertAuth", "OS" +
        /// caption].
        /// </summary>
        public List<string> GetActiveFlags()
        {
            List<string> result = new List<string>();

            DetectFlag(result, FlagVirtualMachine, _vmDetector.Detect);
            DetectFlag(result, FlagActiveDirectory, DetectAD);
            // The DHCP flag comes from the numeric DomainRole of Win32_ComputerSystem and is added
            // when that value is 4 or higher. For example, 5 adds the flag and 3 does not.
            DetectFlag(result, FlagDHCP, () => WMIHelper.GetWMIProprty<ushort>(m_serverName, m_credential, CIMV2Namespace, ClassNameComputerSystem, PropertyDomainRole, m_isLocalHost) >= 4);
            DetectFlag(result, FlagDNS, DetectDns);
            DetectFlag(result, FlagCertAuth, DetectCertAuth);
            DetectFlag(result, FlagHyperV, DetectHyperV);

            // The OS flag is handled outside DetectFlag because it carries the caption text rather
            // than a fixed name. A null result means no OS entry is added.
            string os = GetOSFlag();

            if (os != null)
            {
                result.Add(os);
            }

            return result;
        }

        private bool DetectAD()
        {
            // Reads the Roles string array. The match on "AD" is exact and case-sensitive, and a
            // null array counts as absent.
            string[] roles = WMIHelper.GetWMIProprty<string[]>(m_serverName, m_credential, CIMV2Namespace, ClassNameComputerSystem, PropertyRoles, m_isLocalHost);

            if (roles == null)
            {
                return false;
            }

            return roles.Contains(FlagActiveDirectory);
        }

        private bool DetectCertAuth()
        {
            // Lists every service name through Win32_Service and looks for "CertSvc" with an
            // exact, case-sensitive comparison. A null list counts as not found.
            ICollection<string> services = WMIHelper.GetWMIProprties<string>(m_serverName, m_credential, CIMV2Namespace, ClassNameService, PropertyName, m_isLocalHost);

            if (services == null)
            {
                return false;
            }

            return services.Contains("CertSvc");
        }

        /// <summary>
        /// Hyper-V counts as present if either virtualization namespace accepts a connection. The
        /// v2 namespace is tried only when the first one fails.
        /// </summary>
        private bool DetectHyperV()
        {
            if (WMIHelper.CheckExistenceNamespace(m_serverName, m_credential, HyperVNamespace, m_isLocalHost))
            {
                return true;
            }
            else
            {
                return WMIHelper.CheckExistenceNamespace(m_serverName, m_credential, HyperVNamespaceV2, m_isLocalHost);
            }
        }

        #region OS flag

        /// <summary>
        /// Returns null when the caption is null or empty, or when the read throws. Otherwise the
        /// unsupported captions are tested as substrings in list order, and the first hit returns
        /// "OS" plus that listed caption. For example, "Microsoft Windows XP Professional x64"
        /// gives "OSMicrosoft Windows XP Professional". Any other caption is returned whole with
        /// the "OS" prefix.
        /// </summary>
        private string GetOSFlag()
        {
            string result = null;

            try
            {
                string os = WMIHelper.GetWMIProprty<string>(m_serverName, m_credential, CIMV2Namespace, ClassNameOperatingSystem, PropertyCaption, m_isLocalHost);

                if (string.IsNullOrEmpty(os))
                {
                    return null;
                }

                foreach (string unsupportedCaption in PolicyUnsupportedPlatformCaptions)
                {
                    if (os.Contains(unsupportedCaption))
                    {
                        result = FlagOSPrefix + unsupportedCaption;
                        return result;
                    }
                }

                result = FlagOSPrefix + os;
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(Tracer.Level.Level50, "DetectFlag::Error::{0}::{1}", m_serverName, e.Message);

                result = null;
            }

            return result;
        }

        /// <summary>
        /// Wraps one probe so that any exception is traced with the server and flag name and then
        /// swallowed. The flag is added only when the probe returns true; otherwise resultList is
        /// left untouched.
        /// </summary>
        private void DetectFlag(List<string> resultList, string flagType, Func<bool> flagDeterminant)
        {
            try
            {
                if (flagDeterminant())
                {
                    resultList.Add(flagType);
                }
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(Tracer.Level.Level50, "DetectFlag::Error::{0}::{1}::{2}", m_serverName, flagType, e.Message);

                return;
            }
        }

        #endregion

        /// <summary>
        /// DNS is considered present when the MicrosoftDNS namespace accepts a connection on the
        /// server.
        /// </summary>
        private bool DetectDns()
        {
            return WMIHelper.CheckExistenceNamespace(m_serverName, m_credential, DNSNamespace, m_isLocalHost);
        }
    }

    /// <summary>
    /// Decides whether the server is a virtual machine using one CIMV2 scope opened in the
    /// constructor, plus the server's service list.
    /// </summary>
    internal class VirtualMachineDetector
    {
        private ManagementScope _mgmtScp;

        private string m_serverName;

        public VirtualMachineDetector(string serverName, NetworkCredential credential, bool isLocalHost)
        {
            // A connection failure here is traced and yields a null scope. Every property read in
            // Detect then receives that scope as it is.
            _mgmtScp = WMIHelper.CreateConnectedManagementScope(serverName, credential, "ROOT\\CIMV2", isLocalHost);

            m_serverName = serverName;
        }

        /// <summary>
        /// Detect the computer is whether a virtual machine.
        /// This detection based on the computer info.
        /// </summary>
        public bool Detect()
        {
            // Each check returns true on its first hit, so later checks, including the service
            // scan, run only when earlier ones find nothing. Values are lower-cased before
            // matching, so the substring tests ignore case.
            var win32ComputerSystemDescriptions = WMIHelper.GetWMIProprties<string>(_mgmtScp, "Win32_ComputerSystem", "Caption")?.Select(_ => _.ToLower());

            // Comparing with == true turns a null sequence from a failed read into false instead
            // of throwing.
            if (win32ComputerSystemDescriptions?.Any(x => x.Contains("virtual machine") || x.Contains("virtualmachine")) == true)
            {
                return true;
            }

            var win32BIOSSystemProductName = WMIHelper.GetWMIProprty<string>(_mgmtScp, "Win32_ComputerSystem", "Product")?.ToLower();

            if (win32BIOSSystemProductName?.Contains("virtual machine") == true)
            {
                return true;
            }

            var win32BIOSCaption = WMIHelper.GetWMIProprty<string>(_mgmtScp, "Win32_ComputerSystem", "Caption")?.ToLower();

            if (win32BIOSCaption?.Contains("virtualmachine") == true || win32BIOSCaption?.Contains("virtual machine") == true)
            {
                return true;
            }

            var win32BIOSManufacturerNames = WMIHelper.GetWMIProprty<string[]>(_mgmtScp, "Win32_ComputerSystem", "Manufacturer")?.Select(z => z.ToLower());

            if (win32BIOSManufacturerNames?.Any(z => z.Contains("virtualmachine")) == true)
            {
                return true;
            }

            var win32ComputerSystemModel = WMIHelper.GetWMIProprty<string>(_mgmtScp, "Win32_ComputerSystem", "Model")?.ToLower();

            if (win32ComputerSystemModel?.Contains("virtual machine") == true)
            {
                return true;
            }

            // Computer-system names are lower-cased here and passed to DetectPCBIOS for comparison
            // against fixed platform strings.
            var win32PCBIOSComputerModels = WMIHelper.GetWMIProprties<string>(_mgmtScp, "Win32_ComputerSystem", "Name");

            var win32PCBIOSModels = win32PCBIOSComputerModels?.Select(x => x.ToLower());

            if (DetectPCBIOS(win32PCBIOSModels))
            {
                return true;
            }

            // This last check enumerates every service on the server and reads each one's image
            // path from the remote registry, which costs one registry access per service.
            IEnumerable<ServiceInfo> services = ServiceInfo.GetServicesInfo(m_serverName);

            if (DetectServices(services))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null sequence means the read failed and counts as no match. Otherwise, any entry
        /// matches if it equals one of the fixed platform names, contains "virtual platform", or
        /// starts with "amazon ec2".
        /// </summary>
        private bool DetectPCBIOS(IEnumerable<string> win32PCBIOSModels)
        {
            if (win32PCBIOSModels == null)
            {
                return false;
            }

            return win32PCBIOSModels.Any(s => s.Equals("440bx desktop reference platform") || s.Contains("virtual platform") || s.Equals("google compute engine") || s.Equals("standard pc (i440fx + piix, 1996)") || s.Equals("standard pc (q35 + ich9, 2009)") || s.StartsWith("amazon ec2"));
        }

        /// <summary>
        /// This detection based on the virtual machine services.
        /// </summary>
        private bool DetectServices(IEnumerable<ServiceInfo> services)
        {
            if (services == null)
            {
                return false;
            }

            // Because && binds tighter than ||, each alternative requires both an image path
            // containing "virtual machine" and one of three exact lower-cased service names. A
            // null path counts as no match.
            return services.Any(serviceInfo => (serviceInfo.GetPath()?.Contains("virtual machine") ?? false) && serviceInfo.GetName().Equals("vmicheartbeat") || (serviceInfo.GetPath()?.Contains("virtual machine") ?? false) && serviceInfo.GetName().Equals("qemu guest agent") || (serviceInfo.GetPath()?.Contains("virtual machine") ?? false) && serviceInfo.GetName().Equals("gce agent"));
        }

        /// <summary>
        /// Holds a service's lower-cased name and, when the registry can be read, its lower-cased,
        /// environment-expanded image path.
        /// </summary>
        private sealed class ServiceInfo
        {
            private string _name;

            private string _path;

            public ServiceInfo(ServiceController serviceController, string serverName)
            {
                // The name is set before the registry read, so it is kept even when the path
                // lookup fails.
                SetName(serviceController.ServiceName.ToLower());

                // Any failure in this block, such as no remote registry access or a missing key or
                // value, is swallowed and leaves the path null.
                try
                {
                    string registryPath = "SYSTEM\\CurrentControlSet\\Services\\" + serviceController.ServiceName;

                    // Opens the service's key under HKLM on the named server. ImagePath is read
                    // remotely, but its variables are expanded in this process and therefore take
                    // local values.
                    RegistryKey registryKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, serverName).OpenSubKey(registryPath);

                    var parametersFromKey = registryKey.GetValue("ImagePath").ToString();

                    registryKey.Close();

                    SetPath(Environment.ExpandEnvironmentVariables(parametersFromKey).ToLower());

                    return;
                }
                catch
                {
                }
            }

            public string GetName()
            {
                return _name;
            }

            private void SetName(string name)
            {
                _name = name;
            }

            public string GetPath()
            {
                return _path;
            }

            private void SetPath(string path)
            {
                _path = path;
            }

            public static IEnumerable<ServiceInfo> GetServicesInfo(string serverName)
            {
                // ToArray materializes the sequence, so the registry reads run once, during this
                // call, rather than on every enumeration. Entries are ordered by lower-cased name.
                return ServiceController.GetServices(serverName).Select(s => new ServiceInfo(s, serverName)).OrderBy(_ => _.GetName()).ToArray();
            }
        }
    }

    internal static partial class WMIHelper
    {
        /// <summary>
        /// Builds a scope for the namespace on the server and connects it. Any connection exception
        /// is traced and turned into null, so callers receive null rather than an exception.
        /// </summary>
        public static ManagementScope CreateConnectedManagementScope(string serverName, NetworkCredential credential, string @namespace, bool isLocalHost)
        {
            ManagementPath managementPath = new ManagementPath()
            {
                Server = serverName,
                NamespacePath = @namespace
            };

            ManagementScope managementScope = CreateManagementScope(isLocalHost, managementPath, credential);

            try
            {
                managementScope.Connect();
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(Tracer.Level.Level50, "CreateConnectedManagementScope::Error::{0}::{1}::{2}::{3}", serverName, credential?.UserName, @namespace, e.Message);

                return null;
            }

            return managementScope;
        }

        /// <summary>
        /// Returns the first instance of className, connecting the scope first if it is not already
        /// connected. A null scope, a failed connect or an empty result all give null.
        /// </summary>
        public static ManagementObject GetWMIClass(ManagementScope wmiScope, string className)
        {
            if (wmiScope == null)
            {
                return null;
            }

            if (!wmiScope.IsConnected)
            {
                try
                {
                    wmiScope.Connect();
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo(Tracer.Level.Level50, "CreateConnectedManagementScope::Error::{0}::{1}::{2}::{3}", wmiScope.Path.Server, wmiScope.Options.Username, wmiScope.Path.NamespacePath, e.Message);

                    return null;
                }
            }

            return GetWMIClassInternal(wmiScope, className);
        }

        /// <summary>
        /// Treats a successful Connect as proof that the namespace exists. Any exception, whether
        /// from a missing namespace or refused access, yields false.
        /// </summary>
        public static bool CheckExistenceNamespace(string serverName, NetworkCredential credential, string @namespace, bool isLocalHost)
        {
            ManagementPath managementPath = new ManagementPath()
            {
                Server = serverName,
                NamespacePath = @namespace
            };

            ManagementScope managementScope = CreateManagementScope(isLocalHost, managementPath, credential);

            if (managementScope.IsConnected)
            {
                return true;
            }

            try
            {
                managementScope.Connect();

                return true;
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(Tracer.Level.Level50, "CreateConnectedManagementScope::Error::{0}::{1}::{2}::{3}", serverName, credential?.UserName, @namespace, e.Message);

                return false;
            }
        }

        /// <summary>
        /// The credential is attached only when the target is remote, a credential is present, and
        /// it is not a service account. Otherwise the scope runs under the calling process's
        /// identity.
        /// </summary>
        private static ManagementScope CreateManagementScope(bool isLocalHost, ManagementPath mgmtPath, NetworkCredential credential)
        {
            if (isLocalHost || credential == null || ImpersonateHelper.IsServiceAccount(credential))
            {
                return new ManagementScope(mgmtPath);
            }

            ConnectionOptions connectionOptions = new ConnectionOptions
            {
                Username = credential.UserName,
                Password = credential.Password
            };
            return new ManagementScope(mgmtPath, connectionOptions);
        }

        private static ManagementObject GetWMIClassInternal(ManagementScope wmiScope, string className)
        {
            // Runs SELECT * and returns the first object found. Query errors are traced and give
            // null, and so does an empty result.
            var query = new ObjectQuery("SELECT * FROM " + className);

            try
            {
                using (var searcher = new ManagementObjectSearcher(wmiScope, query))
                {
                    using (var objectCollection = searcher.Get())
                    {
                        foreach (var item in objectCollection)
                        {
                            return (ManagementObject)item;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(Tracer.Level.Level50, "GetWMIClassInternal::Error::{0}::{1}::{2}::{3}", wmiScope.Path.Server, wmiScope.Path.NamespacePath, className, e.Message);

                return null;
            }

            Tracer.TraceFormatInfo(Tracer.Level.Level50, "GetWMIClassInternal::Cannot find class", Array.Empty<object>());

            return null;
        }

        /// <summary>
        /// Reads propertyName from the first returned instance only. The value is returned only
        /// when its runtime type is exactly T, with no conversion, so a ushort property read as int
        /// gives default(T). A null property value makes GetType throw, and the catch turns that
        /// into default(T).
        /// </summary>
        private static T GetWMIProprtyInternal<T>(ManagementScope cimv2Wmi, string className, string propertyName)
        {
            ObjectQuery query = new ObjectQuery("SELECT " + propertyName + " FROM " + className);

            try
            {
                using (var searcher = new ManagementObjectSearcher(cimv2Wmi, query))
                {
                    using (ManagementObjectCollection results = searcher.Get())
                    {
                        foreach (ManagementBaseObject mgtObject in results)
                        {
                            using (mgtObject)
                            {
                                var obj = mgtObject[propertyName];

                                if (obj.GetType() == typeof(T))
                                {
                                    return (T)obj;
                                }
                                else
                                {
                                    Tracer.TraceFormatInfo(Tracer.Level.Level50, "GetWMIProprty::Error::Type '{0}' is invalid (needs {1})", obj.GetType(), typeof(T));
                                    return default(T);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(Tracer.Level.Level50, "GetWMIProprty::Error::{0}::{1}::{2}::{3}::{4}", cimv2Wmi.Path.Server, cimv2Wmi.Path.NamespacePath, className, propertyName, e.Message);

                return default(T);
            }

            Tracer.TraceFormatInfo(Tracer.Level.Level50, "GetWMIClassInternal::Cannot find class", Array.Empty<object>());

            return default(T);
        }

        /// <summary>
        /// Collects the property from every instance. A single value of another type discards
        /// everything gathered so far and returns an empty array. Exceptions also give an empty
        /// array, so the result is never null.
        /// </summary>
        private static ICollection<T> GetWMIProprtiesInternal<T>(ManagementScope cimv2Wmi, string className, string propertyName)
        {
            var result = new List<T>();

            ObjectQuery query = new ObjectQuery("SELECT " + propertyName + " FROM " + className);

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(cimv2Wmi, query))
                {
                    using (ManagementObjectCollection results = searcher.Get())
                    {
                        foreach (ManagementBaseObject mgtObject in results)
                        {
                            using (mgtObject)
                            {
                                var obj = mgtObject[propertyName];

                                if (obj.GetType() == typeof(T))
                                {
                                    result.Add((T)obj);
                                }
                                else
                                {
                                    Tracer.TraceFormatInfo(Tracer.Level.Level50, "GetWMIProprty::Error::Type '{0}' is invalid (needs {1})", result.GetType(), typeof(T));
                                    return Array.Empty<T>();
                                }
                            }
                        }
                    }
                }

                // Reached only when every value matched T. Zero instances give an empty list.
                return result;
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(Tracer.Level.Level50, "GetWMIProprty::Error::{0}::{1}::{2}::{3}::{4}", cimv2Wmi.Path.Server, cimv2Wmi.Path.NamespacePath, className, propertyName, e.Message);

                return Array.Empty<T>();
            }
        }
    }
}

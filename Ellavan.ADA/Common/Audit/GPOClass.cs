using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.ADA.Common.Audit
{
    /// <summary>The part of a group policy a version bump is for.</summary>
    public enum Configuration
    {
        /// <summary>The computer part (the low word of the version).</summary>
        General,
        /// <summary>The user part (the high word).</summary>
        User
    }

    /// <summary>Makes the domain controllers take a changed group policy.</summary>
    public static class GPOClass
    {
        /// <summary>Raises the policy's version in the directory and in its GPT.INI on the controller, so that clients apply it again.</summary>
        public static void IncrementGPVer(string domainName, string domainController, string policyId, Configuration part, string comment)
        {
            int step = part == Configuration.User ? 0x10000 : 1;
            string policyDN = "CN=" + policyId + ",CN=Policies,CN=System," + Singleton<DomainConfiguration>.Instance.GetDomainDN(domainName);
            using (DirectoryEntry policy = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + domainController + "/" + policyDN))
            {
                int version = Convert.ToInt32(policy.Properties["versionNumber"].Value ?? 0, CultureInfo.InvariantCulture) + step;
                policy.Properties["versionNumber"].Value = version;
                policy.CommitChanges();

                string gptIni = string.Format(@"\\{0}\SYSVOL\{1}\Policies\{2}\GPT.INI", domainController, domainName, policyId);
                string[] lines = File.Exists(gptIni) ? File.ReadAllLines(gptIni) : new[] { "[General]" };
                string versionLine = "Version=" + version.ToString(CultureInfo.InvariantCulture);
                lines = lines.Any(l => l.StartsWith("Version=", StringComparison.OrdinalIgnoreCase))
                    ? lines.Select(l => l.StartsWith("Version=", StringComparison.OrdinalIgnoreCase) ? versionLine : l).ToArray()
                    : lines.Concat(new[] { versionLine }).ToArray();
                File.WriteAllLines(gptIni, lines);
                Trace.TraceInformation("Policy {0} on [{1}] at version {2}: {3}", policyId, domainController, version, comment);
            }
        }

        /// <summary>Refreshes the computer policy on the controller (gpupdate, started through WMI); the error comes back in the text.</summary>
        public static bool GP_Update(string domainController, ref string error, ConnectionOptions options)
        {
            return RunRemote(domainController, "gpupdate.exe /target:computer /force", ref error, options);
        }

        /// <summary>The same for Windows 2000 controllers (secedit).</summary>
        public static bool GP2000_Update(string domainController, ref string error, ConnectionOptions options)
        {
            return RunRemote(domainController, "secedit.exe /refreshpolicy machine_policy /enforce", ref error, options);
        }

        private static bool RunRemote(string domainController, string commandLine, ref string error, ConnectionOptions options)
        {
            try
            {
                var scope = new ManagementScope(@"\\" + domainController + @"\root\cimv2", options);
                scope.Connect();
                using (var process = new ManagementClass(scope, new ManagementPath("Win32_Process"), null))
                {
                    object result = process.InvokeMethod("Create", new object[] { commandLine, null, null, null });
                    if (Convert.ToInt32(result, CultureInfo.InvariantCulture) != 0)
                    {
                        error = string.Format("{0} on {1} returned {2}", commandLine, domainController, result);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }

    public static class OSVersionHelper
    {
        /// <summary>The controller's operatingSystem as its computer object gives it; empty when it cannot be read.</summary>
        public static string GetDCOSVersion(string domainController)
        {
            try
            {
                using (DirectoryEntry rootDse = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + domainController + "/RootDSE"))
                {
                    string serverName = rootDse.Properties["serverName"].Value.ToString();
                    using (DirectoryEntry server = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + domainController + "/" + serverName))
                    using (DirectoryEntry computer = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + domainController + "/" + server.Properties["serverReference"].Value))
                    {
                        return Convert.ToString(computer.Properties["operatingSystem"].Value) ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("OS of [{0}]: {1}", domainController, ex.Message);
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// A domain's controllers (the computers under OU=Domain Controllers), each with the policy file
    /// of the policy given read from its SYSVOL; a controller whose file cannot be read carries the error.
    /// </summary>
    public static class FullCollectionConflictFinder
    {
        public static System.Collections.Generic.List<DomainControllerAuditData> FindConflicts(bool logonSessionStorage, string domainName, string domainDN, string accountName, string policyId, int maxControllers)
        {
            var controllers = new System.Collections.Generic.List<DomainControllerAuditData>();
            using (DirectoryEntry ou = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + domainName + "/OU=Domain Controllers," + domainDN))
            using (DirectorySearcher searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(ou, "(objectCategory=computer)", new[] { "dNSHostName" }, SearchScope.Subtree))
            {
                foreach (SearchResult result in searcher.FindAll())
                {
                    if (maxControllers >= 0 && controllers.Count >= maxControllers)
                    {
                        break;
                    }
                    string name = result.Properties["dNSHostName"].Count > 0 ? result.Properties["dNSHostName"][0].ToString() : string.Empty;
                    var data = new DomainControllerAuditData { DomainControllerName = name };
                    var file = new PrivaLio.GPO.PolicyDCTemplateFile(domainName, name, policyId);
                    try
                    {
                        file.ReadFile();
                        data.ChosenPolicyFile = file;
                    }
                    catch (Exception ex)
                    {
                        data.Errors.Add(ex.Message);
                    }
                    controllers.Add(data);
                }
            }
            return controllers;
        }
    }
}

namespace SCMLib.AuditConfigurator
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Net;

    using PrivaLio;

    using Ellavan;
    using Ellavan.Registry;

    using SCMLib.HostImpl;
    using SCMLib.Impersonation;

    /// <summary>
    /// The audit policy processor.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AuditPolicyProcessor : IAuditPolicyProcessor
    {
        /// <summary>
        /// The host name.
        /// </summary>
        private readonly string hostName;

        /// <summary>
        /// The cred.
        /// </summary>
        private readonly NetworkCredential cred;

        /// <summary>
        /// Gets the platform version.
        /// </summary>
        private readonly int platformVersion;

        /// <summary>
        /// Gets a value indicating whether is service.
        /// </summary>
        private readonly bool isService;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuditPolicyProcessor"/> class.
        /// </summary>
        /// <param name="serverName">
        /// The server name.
        /// </param>
        /// <param name="credential">
        /// The credential.
        /// </param>
        public AuditPolicyProcessor(string serverName, NetworkCredential credential)
        {
            this.hostName = serverName;
            this.cred = credential;
            // The platform version is read once when the object is built. All later choices
            // between legacy, CSV and RSoP paths rest on this cached value.
            this.platformVersion = PlatformInfo.GetComputerPlatforom(serverName).Version;
            // The service-account flag decides whether privileges are enabled and whether explicit
            // WMI credentials are supplied.
            this.isService = ImpersonateHelper.IsServiceAccount(credential);
        }

        /// <summary>
        /// Gets a value indicating whether csv policy support.
        /// </summary>
        public bool SupportCSVPolicy
        {
            get
            {
                // The check is strictly greater than 61, so version 61 reports false here even
                // though SetLocalPolicies already chooses CsvPolicy at 61.
                return this.platformVersion > 61;
            }
        }

        /// <summary>
        /// The read effective policies.
        /// </summary>
        /// <param name="policyIds">
        /// The policy ids.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{AuditState}"/>.
        /// </returns>
        public IEnumerable<AuditState> ReadEffectivePolicies(IEnumerable<Guid> policyIds)
        {
            LocalPolicyEditor.AuditPolicyInformationCollection policies = null;
            if (string.IsNullOrEmpty(this.hostName))
            {
                // Privileges are enabled only for a non-service account or when running as the
                // agent. Otherwise the process token is used as is.
                if (!this.isService || ServerProcessor.IsAgent)
                {
                    Ellavan.Win32Api.Security.EnablePrivilegeByName("SeSecurityPrivilege");
                }

                var policy2 = new LocalPolicyEditor.LocalGranularPolicy();
                policies = policy2.GetAuditSubcategoryInformation(policyIds.ToArray());
            }
            else
            {
                // Reading the remote policy through the registry also needs the backup privilege,
                // unlike the local path.
                if (!this.isService || ServerProcessor.IsAgent)
                {
                    Ellavan.Win32Api.Security.EnablePrivilegeByName("SeSecurityPrivilege");
                    Ellavan.Win32Api.Security.EnablePrivilegeByName("SeBackupPrivilege");
                }

                var policy = new LocalPolicyEditor.RegistryPolicy(this.hostName, LocalPolicyEditor.AuditPolicyList.GetAuditPolVersion(this.hostName));
                policies = policy.GetAuditSubcategoryInformation(policyIds.ToArray());
            }

            // Every requested id yields exactly one AuditState, in input order. An id that the
            // policy read did not return gets state 0. The result is lazy, and policyIds is
            // enumerated again here.
            return policyIds.Select(
                a =>
                    {
                        var policyInformation = policies.FirstOrDefault(p => p.AuditSubCategoryGuid == a);
                        return new AuditState(a, policyInformation != null ? policyInformation.AuditingInformation : 0);
                    });
        }

        /// <summary>
        /// The set local policies.
        /// </summary>
        /// <param name="requiredStates">
        /// The required states.
        /// </param>
        public void SetLocalPolicies(IEnumerable<AuditState> requiredStates)
        {
            if (!this.isService || ServerProcessor.IsAgent)
            {
                Ellavan.Win32Api.Security.EnablePrivilegeByName("SeSecurityPrivilege");
            }

            LocalPolicyEditor.IGranularPolicy policy = null;
            // Below version 61 the legacy granular editor is used. From 61 on, the CSV editor is
            // used.
            if (this.platformVersion < 61)
            {
                policy = new LocalPolicyEditor.GranularPolicy();
            }
            else
            {
                IntPtr temp = new IntPtr();
                // File system redirection is turned off so that a 32-bit process reaches the
                // native system folder used by the CSV editor.
                System32SysWow64Redirect.Wow64DisableWow64FsRedirect(ref temp);
                policy = new LocalPolicyEditor.CsvPolicy(this.hostName);
            }

            // One set call is made per distinct state, carrying all categories that share that
            // state. Empty input makes no calls.
            foreach (var group in requiredStates.GroupBy(a => a.State))
            {
                policy.SetAuditSubcategoryInformation(group.Key, group.Select(a => a.Category).ToArray());
            }
        }

        /// <summary>
        /// The get policy source.
        /// </summary>
        /// <param name="requiredStates">
        /// The required states.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{PolicyCheck}"/>.
        /// </returns>
        public IEnumerable<PolicyCheck> GetPolicySource(IEnumerable<PolicyCheck> requiredStates)
        {
            // The RSoP query is attempted only from version 61. On older platforms, or if the
            // query throws, the input is returned unchanged with no source.
            if (this.platformVersion >= 61)
            {
                try
                {
                    var sources = GetAuditPolicy(
                        string.IsNullOrEmpty(this.hostName),
                        this.hostName,
                        this.cred,
                        requiredStates.Select(a => a.Category).ToArray());
                    // Each result keeps its required and effective values and takes its source
                    // from the matching RSoP entry. GetAuditPolicy returns an entry for every
                    // requested category.
                    return requiredStates.Select(a => new PolicyCheck(a.Category, a.Requried, a.Effective, sources.First(s => s.Category == a.Category).Source));
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("AuditPolicyProcessor. Executing WMI query was unsuccessful. {0}", e);
                }
            }

            return requiredStates;
        }

        /// <summary>
        /// The local policy exists.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool LocalPolicyExists()
        {
            return LocalPolicyHelper.LocalPolicyExists(this.hostName);
        }

        /// <summary>
        /// The get audit policy.
        /// </summary>
        /// <param name="isLocalHost">
        /// The is local host.
        /// </param>
        /// <param name="hostName">
        /// The host name.
        /// </param>
        /// <param name="cred">
        /// The cred.
        /// </param>
        /// <param name="auditPolicyIds">
        /// The audit policy ids.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable"/>.
        /// </returns>
        private static IEnumerable<AuditStateSource> GetAuditPolicy(bool isLocalHost, string hostName, NetworkCredential cred, Guid[] auditPolicyIds)
        {
            const string SqlCommand = @"SELECT * FROM AuditPolicy";

            // A local connection uses "localhost". Credentials are set only for a remote host with
            // a non-service account, because WMI rejects explicit credentials on local
            // connections.
            var scope = new ManagementScope(string.Format(@"\\{0}\root\rsop\computer", isLocalHost ? "localhost" : hostName), null);
            if (!isLocalHost)
            {
                if (cred != null && !ImpersonateHelper.IsServiceAccount(cred))
                {
                    scope.Options.Username = cred.UserName;
                    scope.Options.Password = cred.Password;
                }
            }

            var fullSettings = new List<AuditStateSource>();
            using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(SqlCommand)))
            {
                using (var query = searcher.Get())
                {
                    foreach (ManagementBaseObject mo in query)
                    {
                        var value = (uint)mo["AuditingInformation"];
                        var category = new Guid((string)mo["AuditPolicyID"]);
                        // "(Empty GUID)" means no GPO supplied the setting. The source then stays
                        // null and no second query is made.
                        var source = (string)mo["FFPolID"] != "(Empty GUID)" ? GetPolicyFriendlyName(hostName, cred, (string)mo["FFPolID"]) : null;
                        if (auditPolicyIds.Contains(category))
                        {
                            // A raw value of 0 becomes option 4. Any other value keeps only its
                            // low two bits. For example, 3 stays 3, 5 becomes 1, and 0 becomes 4.
                            fullSettings.Add(new AuditStateSource(category, (LocalPolicyEditor.AuditEventOption)(value == 0 ? 4 : value & 3), source));
                        }

                        // Each WMI object is released as soon as it has been read, rather than
                        // when the collection is disposed.
                        mo.Dispose();
                    }
                }
            }

            // Categories that RSoP did not report are added with state 0 and a null source. Found
            // entries come first, then these defaults.
            var defaultSettings = auditPolicyIds.Where(a => fullSettings.Any(f => f.Category == a) == false).Select(a => new AuditStateSource(a, 0, null));
            return fullSettings.Concat(defaultSettings);
        }

        /// <summary>
        /// The get policy friendly name.
        /// </summary>
        /// <param name="hostName">
        /// The host name.
        /// </param>
        /// <param name="cred">
        /// The cred.
        /// </param>
        /// <param name="policyId">
        /// The policy id.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private static string GetPolicyFriendlyName(string hostName, NetworkCredential cred, string policyId)
        {
            const string SqlCommand = @"SELECT * FROM RSOP_GPO WHERE guid = '{0}'";

            var scope = new ManagementScope(string.Format(@"\\{0}\root\rsop\computer", string.IsNullOrEmpty(hostName) ? "localhost" : hostName), null);

            if (cred != null)
            {
                if (!ImpersonateHelper.IsServiceAccount(cred))
                {
                    scope.Options.Username = cred.UserName;
                    scope.Options.Password = cred.Password;
                }
            }

            // Backslashes and single quotes are escaped so that the id fits inside the quoted WQL
            // literal.
            var escapedPolicyId = policyId == null ? null : policyId.Replace(@"\", @"\\").Replace("'", @"\'");
            using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(string.Format(SqlCommand, escapedPolicyId))))
            {
                using (var policies = searcher.Get())
                {
                    // Only the first matching GPO is used. If none matches, the method returns
                    // null.
                    using (var policy = policies.OfType<ManagementBaseObject>().FirstOrDefault())
                    {
                        string source = null;
                        if (policy != null)
                        {
                            source = (string)policy["DisplayName"];
                        }

                        return source;
                    }
                }
            }
        }

        /// <summary>
        /// The local policy helper.
        /// </summary>
        private static class LocalPolicyHelper
        {
            /// <summary>
            /// The policy file name.
            /// </summary>
            private static readonly string PolicyFileName = "UNREADABLE_POLICY_FILE_NAME";

            /// <summary>
            /// The local policy exists.
            /// </summary>
            /// <param name="hostName">
            /// The host name.
            /// </param>
            /// <returns>
            /// The <see cref="bool"/>.
            /// </returns>
            public static bool LocalPolicyExists(string hostName)
            {
                // Only a null host counts as local when picking the folder. An empty string takes
                // the remote root format.
                return File.Exists(Path.Combine(Path.Combine(GetSystemRoot(hostName), GetSystemFolder(hostName == null)), PolicyFileName));
            }

            /// <summary>
            /// The get system root.
            /// </summary>
            /// <param name="hostName">
            /// The host name.
            /// </param>
            /// <returns>
            /// The <see cref="string"/>.
            /// </returns>
            private static string GetSystemRoot(string hostName)
            {
                if (hostName == null)
                {
                    return Environment.ExpandEnvironmentVariables("UNREADABLE_LOCAL_SYSTEM_ROOT");
                }

                return string.Format("UNREADABLE_REMOTE_SYSTEM_ROOT_FORMAT", hostName);
            }

            /// <summary>
            /// The get system folder.
            /// </summary>
            /// <param name="isLocal">
            /// The is local.
            /// </param>
            /// <returns>
            /// The <see cref="string"/>.
            /// </returns>
            private static string GetSystemFolder(bool isLocal)
            {
                if (isLocal)
                {
                    // The alternate folder is returned only when both the process-level and
                    // machine-level variables match the given values.
                    if (Environment.GetEnvironmentVariable("UNREADABLE_ARCHITECTURE_VARIABLE", EnvironmentVariableTarget.Process) == "UNREADABLE_PROCESS_ARCHITECTURE"
                        && Environment.GetEnvironmentVariable("UNREADABLE_ARCHITECTURE_VARIABLE", EnvironmentVariableTarget.Machine) == "UNREADABLE_MACHINE_ARCHITECTURE")
                    {
                        return "UNREADABLE_REDIRECTED_SYSTEM_FOLDER";
                    }
                }

                return "UNREADABLE_SYSTEM_FOLDER";
            }
        }
    }
}

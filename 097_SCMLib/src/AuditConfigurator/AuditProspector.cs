namespace SCMLib.AuditConfigurator
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.ServiceProcess;

    using Ellavan.Registry;

    using SCMLib.HostImpl;
    using SCMLib.ServerSessions;

    /// <summary>
    /// The audit prospector.
    /// </summary>
    public static class AuditProspector
    {
        /// <summary>
        /// The test backup privilege 2.
        /// </summary>
        /// <param name="serverName">
        /// The server name.
        /// </param>
        /// <param name="platformInfo">
        /// The platform info.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool TestBackupPrivilege2(string serverName, PlatformInfo platformInfo)
        {
            WinAPIRegistryKey machineKey = null;
            WinAPIRegistryKey machineKey2 = null;
            try
            {
                // A null server opens the local hive, and any other value opens the remote hive.
                // Success of both opens is the test itself.
                machineKey = serverName != null ? WinAPIRegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, serverName, true, platformInfo, true) : new WinAPIRegistryKey(Microsoft.Win32.RegistryHive.LocalMachine, true, platformInfo, true);
                machineKey2 = machineKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Control");
            }
            catch (Exception ex)
            {
                // Any failure to open either key is logged and reported as false rather than
                // thrown.
                Tracer.TraceInfo(string.Format("AuditProspector.TestBackupPrivilege2({0}): {1}", serverName, ex));
                return false;
            }
            finally
            {
                // Both keys are disposed on every path, including after a failed open.
                if (machineKey != null)
                {
                    machineKey.Dispose();
                }

                if (machineKey2 != null)
                {
                    machineKey2.Dispose();
                }
            }

            return true;
        }

        /// <summary>
        /// The get audit policy via registry.
        /// </summary>
        /// <param name="serverName">
        /// The server name.
        /// </param>
        /// <param name="apv">
        /// The apv.
        /// </param>
        /// <param name="isServiceAccount">
        /// The is service account.
        /// </param>
        /// <returns>
        /// The <see cref="AuditCategoryMap"/>.
        /// </returns>
        public static AuditCategoryMap GetAuditPolicyViaRegistry(string serverName, LocalPolicyEditor.AuditPolVersion apv, bool isServiceAccount)
        {
            var acm = new AuditCategoryMap();
            // Same privilege rule as the processor: the privilege is enabled only for a
            // non-service account or when running as the agent.
            if (!isServiceAccount || ServerProcessor.IsAgent)
            {
                Ellavan.Win32Api.Security.EnablePrivilegeByName("SeBackupPrivilege");
            }

            var portable = new LocalPolicyEditor.RegistryPolicy(serverName, apv);

            var guidList = new List<Guid>();
            // Indexes run from 0 to top - 1, so the list covers every subcategory known for this
            // policy version.
            var top = LocalPolicyEditor.AuditPolicyList.GetMaxSubcategoryIndex(apv);
            for (var i = 0; i < top; i++)
            {
                guidList.Add(LocalPolicyEditor.AuditPolicyList.GetSubcategoryByIndex(apv, i));
            }

            foreach (var tmp in portable.GetAuditSubcategoryInformation(guidList.ToArray()))
            {
                acm.Map.Add(new AuditState(tmp.AuditSubCategoryGuid, tmp.AuditingInformation));
            }

            return acm;
        }

        /// <summary>
        /// The generate policy ui name.
        /// </summary>
        /// <param name="ast">
        /// The ast.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GeneratePolicyUiName(AuditState ast)
        {
            var converter = TypeDescriptor.GetConverter(typeof(LocalizableAuditEventOption));
            if (LocalPolicyEditor.AuditPolicyList.IsCategory(ast.Category))
            {
                var man = Properties.PolicyResources.Legacy.ResourceManager;
                // The position of the GUID in CategoryList is cast to AuditEventType. This relies
                // on the list order matching the enum order.
                var category = (LocalPolicyEditor.AuditEventType)LocalPolicyEditor.AuditPolicyList.CategoryList.IndexOf(ast.Category);
                return string.Format("{0}: {1}", man.GetString(category.ToString()), converter.ConvertToString(ast.State));
            }

            // Subcategories render as "Category(Subcategory): State". Top-level categories take
            // their names from the legacy resources instead.
            return string.Format(
                "{0}({1}): {2}",
                LocalPolicyEditor.AuditPolicyList.GetCategoryNameByCategory(LocalPolicyEditor.AuditPolicyList.GetCategoryBySubcategory(ast.Category)),
                LocalPolicyEditor.AuditPolicyList.GetSubcategoryNameBySubcategory(ast.Category),
                converter.ConvertToString(ast.State));
        }

        /// <summary>
        /// The generate warning for missing audit policies.
        /// </summary>
        /// <param name="serverName">
        /// The server name.
        /// </param>
        /// <param name="missing">
        /// The missing.
        /// </param>
        /// <returns>
        /// The <see cref="ICollection"/>.
        /// </returns>
        public static ICollection<Error> GenerateWarningForMissingAuditPolicies(string serverName, AuditCategoryMap missing)
        {
            var result = new List<Error>();
            var problems = new List<string>();
            foreach (var policy in missing.Map)
            {
                problems.Add(GeneratePolicyUiName(policy));
            }

            // Nothing is reported when no policies are missing, and the result is then an empty
            // list. A single entry with Error severity lists all missing policies.
            if (problems.Count > 0)
            {
                var message = Funcs.Formatter(Properties.Resources.AuditWarning, GenerateProblemStringDefault(problems));
                result.Add(new Error(SeverityLevel.Error, serverName, message));
            }

            return result;
        }

        /// <summary>
        /// The generate problem string default.
        /// </summary>
        /// <param name="problems">
        /// The problems.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GenerateProblemStringDefault(IEnumerable<string> problems)
        {
            // For the list ["A", "B"] this yields NewLine + "A * " + NewLine + "B" + NewLine.
            return GenerateProblemString(problems, Environment.NewLine, " * " + Environment.NewLine, string.Empty + Environment.NewLine);
        }

        /// <summary>
        /// The generate problem string.
        /// </summary>
        /// <param name="problems">
        /// The problems.
        /// </param>
        /// <param name="begin">
        /// The begin.
        /// </param>
        /// <param name="separator">
        /// The separator.
        /// </param>
        /// <param name="end">
        /// The end.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GenerateProblemString(IEnumerable<string> problems, string begin, string separator, string end)
        {
            // The sequence is copied once before joining. An empty sequence gives begin + end.
            return begin + string.Join(separator, new List<string>(problems).ToArray()) + end;
        }

        /// <summary>
        /// The get policy via lsa.
        /// </summary>
        /// <param name="serverName">
        /// The server name.
        /// </param>
        /// <returns>
        /// The <see cref="AuditCategoryMap"/>.
        /// </returns>
        public static AuditCategoryMap GetPolicyViaLsa(string serverName)
        {
            var acm = new AuditCategoryMap();
            using (var policy = new LocalPolicyEditor.Policy(serverName, LocalPolicyEditor.Policy.AccessMask.ViewAuditInformation))
            {
                foreach (var t in policy.AuditEventTypes)
                {
                    var info = policy.GetAuditEventTypeInformation(t);
                    // The numeric value of each event type is used as the index into the category
                    // list.
                    acm.Map.Add(new AuditState(LocalPolicyEditor.AuditPolicyList.GetCategoryByIndex((int)t), info));
                }
            }

            return acm;
        }
    }
}

/*
 * Reads the firewall rule list from a computer's registry and checks that every rule name needed
 * for event log or scheduled task access is present. Each such rule must have an Action field
 * equal to Allow. A missing key, value or Action field throws FirewallCheckException. A rule that
 * is present but whose Action is not Allow makes the check return false.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Ellavan.Registry;
using Ellavan.RegistryKey;
using SCMLib.HostImpl;

namespace SCMLib.Impl
{
    public static class FirewallRuleChecker
    {
        public const string FirewallRulesKeyPath = @"System\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\FirewallRules";
        public static readonly string[] DefaultEventLogRuleNames =
        {
            "EventlogRemoteAdmin", "RemoteEventlogSvcIn", "Ellavan Auditor Agent Identification"
        };

        public static readonly string[] DefaultScheduledTaskRuleNames =
        {
            "RmtSvcToSchTasksIn", "Ellavan Auditor Agent Identification"
        };

        public static bool CheckDefaultScheduledTaskRules(string computerName, bool isServiceAccount)
        {
            // True for a non-service account or when running as the agent. The same value is
            // passed to both flag parameters of WinAPIRegistryKey_New.
            var isServiceOnTarget = !isServiceAccount || ServerProcessor.IsAgent;
            var hklmBaseKey = AdvapiRegistryFactory.OpenRemoteMachineRegistry(RegistryHive.LocalMachine, computerName);
            var hklmKey = new WinAPIRegistryKey_New(RegistryHive.LocalMachine, isServiceOnTarget, hklmBaseKey, null, isServiceOnTarget);

            if (!GetKeyBase(hklmKey, FirewallRulesKeyPath, out WinAPIRegistryKeyBase rulesKeyBase))
                throw new FirewallCheckException($"Key '{hklmKey.Path}' is not found");

            return CheckRules(rulesKeyBase, DefaultScheduledTaskRuleNames);
        }

        public static bool CheckDefaultEventLogRules(string computerName, bool isServiceAccount)
        {
            var isServiceOnTarget = !isServiceAccount || ServerProcessor.IsAgent;
            var hklmBaseKey = AdvapiRegistryFactory.OpenRemoteMachineRegistry(RegistryHive.LocalMachine, computerName);
            var hklmKey = new WinAPIRegistryKey_New(RegistryHive.LocalMachine, isServiceOnTarget, hklmBaseKey, null, isServiceOnTarget);

            if (!GetKeyBase(hklmKey, FirewallRulesKeyPath, out WinAPIRegistryKeyBase rulesKeyBase))
                throw new FirewallCheckException($"Key '{hklmKey.Path}' is not found");

            return CheckRules(rulesKeyBase, DefaultEventLogRuleNames);
        }

        public static bool CheckRules(WinAPIRegistryKeyBase key, string[] ruleNames)
        {
            // Rules are checked in order, and the first one that is not allowed ends the loop with
            // false. Names after it are not even tested for existence.
            foreach (var name in ruleNames)
            {
                if (!key.ValueExists(name))
                    throw new FirewallCheckException($"The value '{name}' is not found in '{key.Path}'");
                if (!CheckValidDCOM(key.GetValue(name).ToString().Split('|'), "Action", "Allow", name))
                    return false;
            }
            return true;
        }

        private static bool CheckValidDCOM(string[] infoArray, string ruleTag, string status, string valueName)
        {
            // Takes the first pipe-separated field that starts with the tag. For a value such as
            // "Action=Allow|Active=TRUE|Dir=In" this is "Action=Allow", which splits into "Action"
            // and "Allow" and returns true. "Action=Block" returns false.
            var actionInfo = infoArray.FirstOrDefault(p => p.StartsWith(ruleTag));
            if(string.IsNullOrEmpty(actionInfo))
                throw new FirewallCheckException($"'{valueName}' rule is not valid: '{ruleTag}' parameter is not found");
            var actionData = actionInfo.Split('=');
            // A field like "Action=Allow=1" splits into three parts and throws. "Action=" gives an
            // empty status, which compares unequal and returns false.
            if (actionData.Length != 2)
                throw new FirewallCheckException($"'{valueName}' rule is not valid: '{ruleTag}' parameter is invalid");
            return actionData[1] == status;
        }

        private static bool GetKeyBase(WinAPIRegistryKeyBase baseKey, string subKeyPath, out WinAPIRegistryKeyBase subKeyBase)
        {
            if (!baseKey.SubKeyExist(subKeyPath))
            {
                subKeyBase = null;
                return false;
            }

            // KEY_WOW64_64KEY is added to the key's default access so that the 64-bit registry
            // view is opened.
            subKeyBase = baseKey.OpenSubKeyBase(subKeyPath, REGSAM.KEY_WOW64_64KEY | baseKey.DefaultREGSAM, false);
            return true;
        }
    }
}

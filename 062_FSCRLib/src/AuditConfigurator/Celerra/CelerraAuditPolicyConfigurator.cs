/*
 * Checks a machine's audit settings against the requested states. Each category's actual value
 * comes from the target's GPO cache file or, as a fallback or when asked, from an HKLM registry
 * value. It passes if every requested flag bit is set. CheckLocalPolicy sends per-category errors
 * and mismatches to the handler. SetLocalPolicy always throws NotSupportedException.
 */
using System.Collections.Generic;
using FSCRLib.AgentWrapper;
using FSCRLib.AuditConfigurator.Windows;
using FSCRLib.UFunctions.Remote;

namespace FSCRLib.AuditConfigurator.Celerra
{
    using LocalPolicyEditor;

    class CelerraAuditPolicyConfigurator : LocalPolicyConfigurator
    {
        private bool auditViaLocalFile;
        private string computer;

        /// <summary>
        /// Indexed by the LegacyPolicy value cast to int, so list order must follow that enum; a
        /// value of 9 or more falls outside these nine entries and throws.
        /// </summary>
        readonly List<string> subcategoryRegistryValues = new List<string> { "AuditAccountLogon", "AuditAccountManage", "AuditDSAccess", "AuditLogonEvents", "AuditObjectAccess", "AuditPolicyChange", "AuditPrivilegeUse", "AuditProcessTracking", "AuditSystemEvents" };

        public CelerraAuditPolicyConfigurator(string computer, bool auditViaLocalFile)
        {
            this.auditViaLocalFile = auditViaLocalFile;
            this.computer = computer;
        }

        public override string GeneratePolicyName(AuditState state)
        {
            return AuditSettingsChecker.GeneratePolicyUiName(state);
        }

        public override bool CheckLocalPolicy(ICollection<AuditState> states, ILocalPolicyHandler handler)
        {
            bool isOk = true;

            foreach (var state in states)
            {
                // Defaults to the GUID text so the handler still gets a name if GeneratePolicyName
                // throws.
                string policyName = state.Category.ToString();
                bool check = true;
                AuditState actualState = state;

                try
                {
                    policyName = GeneratePolicyName(state);
                    check = IsLocalPolicyOK(state, out actualState);
                }
                catch (System.Exception e)
                {
                    handler.OnCheckPolicyError(policyName, e);
                    // A read error is reported but leaves isOk unchanged; only a confirmed
                    // mismatch returns false.
                    continue;
                }

                if (!check)
                {
                    handler.OnInvalidPolicy(state, actualState);
                    isOk = false;
                }

            }

            return isOk;
        }

        public override void SetLocalPolicy(AuditState state)
        {
            throw new System.NotSupportedException();
        }

        protected override bool IsLocalPolicyOK(AuditState state, out AuditState actualState)
        {
            AuditEventOption gpoValue;
            // A GUID absent from CategoryList yields -1, which makes the list lookup below throw;
            // CheckLocalPolicy catches that as a check error.
            LegacyPolicy auditPolicy = (LegacyPolicy)AuditPolicyList.CategoryList.IndexOf(state.Category);
            string categoryName = auditPolicy.ToString();
            string subcategoryName = GetSubcategoryValueName(auditPolicy);

            // The GPO cache is read first; a missing INI file or entry falls back to the registry
            // value.
            if (!auditViaLocalFile)
            {
                try { gpoValue = GetGpoSettingsValue(computer, categoryName); }
                catch (MissingIniEntryException) { gpoValue = GetAgentSettingsValue(computer, subcategoryName); }
                catch (IniFileNotFoundException) { gpoValue = GetAgentSettingsValue(computer, subcategoryName); }
            }
            else
            { gpoValue = GetAgentSettingsValue(computer, subcategoryName); }

            actualState = new AuditState(state.Category, gpoValue);

            // Every requested bit must be present, e.g. requested 3 with actual 1 gives 1 & 3 = 1,
            // not 3, so the check fails; extra actual bits do not matter.
            return (gpoValue & state.State) == state.State;
        }

        private AuditEventOption GetGpoSettingsValue(string computer, string categoryName)
        {
            // Prefixing two backslashes makes a UNC path on the target computer.
            var settingsFile = @"\\" + Funcs.Combine(computer, @"Machine\Microsoft\VDM");

            var cache = new GpoCacheFile(settingsFile);
            return (AuditEventOption)cache.ReadVdmPolicy(categoryName);
        }

        private AuditEventOption GetAgentSettingsValue(string computer, string subcategoryName)
        {
            var localAuditSubkeyName = @"Software\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\test";
            AuditEventOption actualState;

            using (var k = RegistryHelper.OpenHklmSubkey(computer, localAuditSubkeyName, RegistryWrapper.Regsam.KeyExecute))
            {
                // The registry value is unboxed straight to int, so it must be stored as a DWORD.
                int x = (int)k.GetValue(subcategoryName);
                actualState = (AuditEventOption)x;
            }

            return actualState;
        }

        private string GetSubcategoryValueName(LegacyPolicy categoryIndex)
        {
            return this.subcategoryRegistryValues[(int)categoryIndex];
        }
    }
}

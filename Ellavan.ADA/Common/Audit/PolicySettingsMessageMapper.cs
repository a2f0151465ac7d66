namespace Ellavan.ADA.Common.Audit
{
    public static class PolicySettingsMessageMapper
    {
        /// <summary>A setting as the reports show it.</summary>
        public static string GetDisplayString(PolicySettingValues value)
        {
            switch (value)
            {
                case PolicySettingValues.No: return "No auditing";
                case PolicySettingValues.Success: return "Success";
                case PolicySettingValues.Failure: return "Failure";
                default: return "Not defined";
            }
        }

        /// <summary>The setting of an [Event Audit] value (empty: not defined).</summary>
        public static PolicySettingValues Parse(string value)
        {
            switch ((value ?? string.Empty).Trim())
            {
                case "0": return PolicySettingValues.No;
                case "1":
                case "3": return PolicySettingValues.Success;
                case "2": return PolicySettingValues.Failure;
                default: return PolicySettingValues.NotDefined;
            }
        }
    }
}

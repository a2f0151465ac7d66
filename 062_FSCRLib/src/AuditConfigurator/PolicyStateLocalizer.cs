using FSCRLib.EventAnalysis.Locales;

namespace FSCRLib.AuditConfigurator
{
    /// <summary>
    /// Localizer for PolicyState enum values
    /// </summary>
    internal class PolicyStateLocalizer : FlagEnumLocalizer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PolicyStateLocalizer()
        {
            LocalizableType = typeof(LocalizableAuditEventOption);
            ResManager = Properties.PolicyResources.PolicyState.ResourceManager;
        }
    }
}

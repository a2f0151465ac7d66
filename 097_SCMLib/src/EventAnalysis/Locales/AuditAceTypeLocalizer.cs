using SCMLib.Properties;

namespace SCMLib.EventAnalysis.Locales
{
    /// <summary>
    /// Renders audit ACE type flags as a comma-separated localized list (a name the resources lack
    /// stays as it is).
    /// </summary>
    class AuditAceTypeLocalizer : FlagEnumLocalizer
	{
		public AuditAceTypeLocalizer()
		{
			LocalizableType = typeof(LocalizableAuditAceTypes);
			ResManager = Resources.ResourceManager;
		}
	}
}

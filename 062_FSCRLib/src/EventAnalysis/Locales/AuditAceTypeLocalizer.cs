/*
 * Flag localizer for LocalizableAuditAceTypes values, using strings from the AuditAceType
 * resources.
 */
using Ellavan.Utils;
using FSCRLib.Properties;

namespace FSCRLib.EventAnalysis.Locales
{
    class AuditAceTypeLocalizer : FlagEnumLocalizer
	{
		public AuditAceTypeLocalizer()
		{
			LocalizableType = typeof(LocalizableAuditAceTypes);
			ResManager = FileResources.AuditAceType.ResourceManager;
		}
	}
}

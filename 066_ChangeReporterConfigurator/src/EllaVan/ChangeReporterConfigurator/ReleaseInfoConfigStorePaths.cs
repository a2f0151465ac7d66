/*
 * Node name and attribute name for stored release information.
 */
namespace EllaVan.ChangeReporterConfigurator
{
	public static class ReleaseInfoConfigStorePaths
	{
		public const string ReleaseInfoNodeName = @"\ReleaseInfo";
		public const string IsRtmAttribute = "IsRTM";
	}
}

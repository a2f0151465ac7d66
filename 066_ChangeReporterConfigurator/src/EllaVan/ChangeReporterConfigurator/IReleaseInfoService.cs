/*
 * Contract that reports whether a release version is present.
 */
namespace EllaVan.ChangeReporterConfigurator
{
	public interface IReleaseInfoService
	{
		bool HasReleaseVersion();
	}
}

/*
 * Whether license usage is counted per scope item or as one total.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public enum LicenseUsageType
    {
        ByScopeItem,
        ByTotal
    }
}

/*
 * Choice between loading everything and loading only the configuration.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public enum LoadOption
    {
        All,
        OnlyConfiguration
    }
}

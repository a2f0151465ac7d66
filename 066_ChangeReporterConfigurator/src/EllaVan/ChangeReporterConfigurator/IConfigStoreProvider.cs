namespace EllaVan.ChangeReporterConfigurator
{
    /// <summary>
    /// The store provider the facade picks from the registry; the settings are read through the
    /// configuration server whichever is chosen.
    /// </summary>
    internal interface IConfigStoreProvider
    {
    }

    internal sealed class DefaultConfigStoreProvider : IConfigStoreProvider
    {
    }

    internal sealed class AlternateConfigStoreProvider : IConfigStoreProvider
    {
    }
}

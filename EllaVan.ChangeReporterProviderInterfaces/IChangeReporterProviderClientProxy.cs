namespace EllaVan.ChangeReporterProviderInterfaces
{
    /// <summary>
    /// What a provider is handed by the console: the managed object it works on (its encoded
    /// name) and the console's configurator (an EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator).
    /// </summary>
    public interface IChangeReporterProviderClientProxy
    {
        string ManagedObjectName { get; }

        object ChangeReporterConfigurator { get; }
    }
}

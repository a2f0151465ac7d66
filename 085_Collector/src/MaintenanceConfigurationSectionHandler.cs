using System.Configuration;

/// <summary>
/// The collector's maintenance settings: whether the host service managers are used, and whether
/// SQL connections that end with a warning are tried again.
/// </summary>
internal sealed class MaintenanceConfigurationSectionHandler : ConfigurationElement
{
    [ConfigurationProperty("enabled", IsRequired = false, DefaultValue = false)]
    public bool Enabled
    {
        get { return (bool)this["enabled"]; }
        set { this["enabled"] = value; }
    }

    [ConfigurationProperty("retryWarningConnectionProcessing", IsRequired = false, DefaultValue = true)]
    public bool RetryWarningConnectionProcessing
    {
        get { return (bool)this["retryWarningConnectionProcessing"]; }
        set { this["retryWarningConnectionProcessing"] = value; }
    }
}

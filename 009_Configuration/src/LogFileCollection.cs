using System.Configuration;

/// <summary>
/// Collection of log file configuration elements
/// </summary>
internal sealed class LogFileCollection : ConfigurationElementCollection
{
    protected override ConfigurationElement CreateNewElement()
    {
        return new LogFileElement();
    }
    /// <summary>
    /// Entries are keyed by name, so two log files with the same name conflict within one
    /// collection.
    /// </summary>
    protected override object GetElementKey(ConfigurationElement element)
    {
        return ((LogFileElement)element).Name;
    }
}

using System.Configuration;

/// <summary>
/// Log file configuration element
/// </summary>
internal sealed partial class LogFileElement : ConfigurationElement
{
    // System.Configuration makes the element with this constructor when the section is read.
    public LogFileElement()
    {
    }

    public LogFileElement(string name, string level)
    {
        Name = name;
        Level = level;
    }

    /// <summary>
    /// Required because the name is the collection key and the trace source id.
    /// </summary>
    [ConfigurationProperty("name", IsRequired = true)]
    public string Name
    {
        get => (string)base["name"];
        set => base["name"] = value;
    }

    /// <summary>
    /// Parsed into a trace level later; an unparseable value skips this source.
    /// </summary>
    [ConfigurationProperty("level", DefaultValue = "Info", IsRequired = false)]
    public string Level
    {
        get => (string)base["level"];
        set => base["level"] = value;
    }
}

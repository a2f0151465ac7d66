using System.Configuration;

/// <summary>
/// Bottleneck configuration definitions
/// </summary>
internal sealed class LoggerElement : ConfigurationElement
{
    /// <summary>
    /// The defaults below apply only when the element is read from configuration with attributes
    /// missing.
    /// </summary>
    // System.Configuration makes the element with this constructor when the section is read.
    public LoggerElement()
    {
    }

    public LoggerElement(string level, int logSize, int filesCount)
    {
        Level = level;
        LogSize = logSize;
        FilesCount = filesCount;
    }

    [ConfigurationProperty("level", DefaultValue = "Info", IsRequired = false)]
    public string Level
    {
        get => (string)base["level"];
        set => base["level"] = value;
    }

    /// <summary>
    /// Default size 80 and count 10 are passed unchanged to the directory listener update.
    /// </summary>
    [ConfigurationProperty("logSize", DefaultValue = (int)80, IsRequired = false)]
    public int LogSize
    {
        get => (int)base["logSize"];
        set => base["logSize"] = value;
    }

    [ConfigurationProperty("filesCount", DefaultValue = (int)10, IsRequired = false)]
    public int FilesCount
    {
        get => (int)base["filesCount"];
        set => base["filesCount"] = value;
    }
    
    /// <summary>
    /// As the default collection, logFile entries sit directly under the logger element.
    /// </summary>
    [ConfigurationProperty("logFiles", IsDefaultCollection = true)]
    [ConfigurationCollection(typeof(LogFileCollection), AddItemName = "logFile")]
    public LogFileCollection LogFiles
    {
        get => (LogFileCollection)base["logFiles"];
        set => base["logFiles"] = value;
    }
}

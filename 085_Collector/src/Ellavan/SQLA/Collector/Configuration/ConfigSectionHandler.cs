/*
 * Maps a configuration section with three optional child elements, one of them holding logger
 * settings, onto typed properties. Each property reads and writes through the ConfigurationElement
 * indexer by its attribute or element name, so a value comes from the parsed XML or, when that is
 * absent, from the declared default.
 */
using System;
using System.Configuration;

internal sealed class LoggerElement : ConfigurationElement
{
    // System.Configuration makes the element with this constructor when the section is read.
    public LoggerElement()
    {
    }

    /// <summary>
    /// Builds the element in code; each assignment goes through the same indexer that parsed
    /// attributes fill.
    /// </summary>
    public LoggerElement(string level, int logSize, int filesCount, Boolean hideStatusLog)
    {
        Level = level;
        LogSize = logSize;
        FilesCount = filesCount;
        HideStatusLog = hideStatusLog;
    }

    /// <summary>
    /// Any string in the file is accepted as the level as is, since no validator is declared; an
    /// omitted attribute yields "Info".
    /// </summary>
    [ConfigurationProperty("level", IsRequired = false, DefaultValue = "Info")]
    public string Level
    {
        get { return (string)this["level"]; }
        set { this["level"] = value; }
    }

    /// <summary>
    /// Defaults apply per attribute, so an element that sets only logSize still reports FilesCount
    /// 10 and HideStatusLog true.
    /// </summary>
    [ConfigurationProperty("logSize", IsRequired = false, DefaultValue = 80)]
    public int LogSize
    {
        get { return (int)this["logSize"]; }
        set { this["logSize"] = value; }
    }

    [ConfigurationProperty("filesCount", IsRequired = false, DefaultValue = 10)]
    public int FilesCount
    {
        get { return (int)this["filesCount"]; }
        set { this["filesCount"] = value; }
    }

    [ConfigurationProperty("hideStatusLog", IsRequired = false, DefaultValue = true)]
    public Boolean HideStatusLog
    {
        get { return (Boolean)this["hideStatusLog"]; }
        set { this["hideStatusLog"] = value; }
    }

    public override String ToString()
    {
        return String.Format("LogLevel={0}, LogSize={1}, FilesCount={2}, HideStatusLog={3}", Level,
            LogSize, FilesCount, HideStatusLog);
    }
}

namespace Ellavan.SQLA.Collector.Configuration
{
    /// <summary>
    /// None of the three child elements is required; for element-typed properties the framework
    /// supplies an instance built from defaults when the element is missing, so an absent element
    /// does not make a getter return null.
    /// </summary>
    internal sealed class ConfigSectionHandler : ConfigurationSection
    {
        [ConfigurationProperty("errorsThrottling", IsRequired = false)]
        public ThrottlingConfigElement ErrorsThrottling
        {
            get { return (ThrottlingConfigElement)this["errorsThrottling"]; }
            set { this["errorsThrottling"] = value; }
        }

        [ConfigurationProperty("maintenanceConfiguration", IsRequired = false)]
        public MaintenanceConfigurationSectionHandler MaintenanceConfiguration
        {
            get { return (MaintenanceConfigurationSectionHandler)this["maintenanceConfiguration"]; }
            set { this["maintenanceConfiguration"] = value; }
        }

        [ConfigurationProperty("loggerConfiguration", IsRequired = false)]
        public LoggerElement LoggerConfiguration
        {
            get { return (LoggerElement)this["loggerConfiguration"]; }
            set { this["loggerConfiguration"] = value; }
        }

        public override String ToString()
        {
            return String.Format("ErrorsThrottling={0} MaintenanceConfiguration={1} LoggerConfiguration={2}",
                ErrorsThrottling, MaintenanceConfiguration, LoggerConfiguration);
        }
    }
}

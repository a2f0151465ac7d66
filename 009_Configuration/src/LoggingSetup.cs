/*
 * Connects the logger to the application configuration. It registers a directory listener named
 * after the executing assembly at the configured log path, and it reads the bottleneckSettings
 * section and traces a report of it. It then applies a logger element's file rotation, global
 * trace level and per-source levels. A malformed level is skipped without stopping the remaining
 * settings.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.Logger.Client;
using Ellavan.Common.Logger.ObjectModel;
using Ellavan.SQLA.Common.Helpers;
using SqlaServiceHost.Configuration;
using Logger = Ellavan.Common.Logger.Client.Logger;
using TraceLevel = Ellavan.Common.Logger.ObjectModel.TraceLevel;

internal static class LoggingSetup
{
    private const string BottleneckConfigSectionName = "bottleneckSettings";

    /// <summary>
    /// An empty string replaces a null assembly name, so the listener never gets a null Name.
    /// </summary>
    private static readonly string InstanceName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name ?? string.Empty;

    public static void RegisterDirectoryListener()
    {
        Logger.AddDirectoryListener(new DirectoryListenerInfo { Name = InstanceName, Path = ConfigurationHelper.GetLogPath() });
    }

    public static ConfigSectionHandler ReadConfigSection()
    {
        ConfigSectionHandler configSections = null;

        try
        {
            configSections = (ConfigSectionHandler)System.Configuration.ConfigurationManager.GetSection(BottleneckConfigSectionName);
            var m = ConfigSectionHandler.BuildReport(configSections);
            Trace.TraceInformation(m);
        }
        catch (Exception ex)
        {
            // Any failure in reading, casting or building the report is traced as a warning, and
            // whatever was assigned before the failure is returned. A section that fails only in
            // BuildReport is therefore still returned.
            Trace.TraceWarning($"Error occurred during reading {BottleneckConfigSectionName}: {ex}");
        }

        return configSections;
    }

    public static void ApplyLoggerConfig(LoggerElement loggerElement)
    {
        if (loggerElement == null)
            return;

        var configuration = loggerElement;

        // Rotation settings are applied before the level is parsed, so an invalid level string
        // does not prevent them.
        Logger.UpdateDirectoryListener(configuration.FilesCount, configuration.LogSize);

        try
        {
            // Enum.Parse here is case-sensitive and throws on an unknown name. The exception is
            // swallowed and the previous trace level stays in force.
            var traceLevel = (TraceLevel)Enum.Parse(typeof(TraceLevel), configuration.Level);
            Logger.Update(traceLevel);
        }
        catch (Exception)
        {
            // ignored
        }

        if (configuration.LogFiles is { Count: > 0 })
        {
            foreach (LogFileElement logFile in configuration.LogFiles)
            {
                var fileLogLevel = TraceLevel.Warning;
                var sourceId = logFile.Name;

                try
                {
                    // Parsing and registering share one try, so a source whose level does not
                    // parse is not registered at all, and the loop moves on to the next file.
                    fileLogLevel = (TraceLevel)Enum.Parse(typeof(TraceLevel), logFile.Level);
                    Logger.AddOrUpdateSource(new TraceSourceId(sourceId), fileLogLevel);
                }
                catch (Exception)
                {
                    // ignored
                }   
            }
        }
    }
}

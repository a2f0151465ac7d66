/*
 * Entry point of a collector process that parses the command line, sets up file logging, runs one
 * AuditCollectionJob and then shuts down. Logging is configured in two stages: a listener is added
 * right after the arguments are parsed, and the loaded config section later adjusts file count,
 * size and level. If an event handle was inherited, a ShutdownWatcher is handed the same
 * CancellationTokenSource whose token the job receives. The TRACE define keeps the Trace calls
 * compiled in.
 */
#define TRACE
using CancellationTokenSource = Ellavan.Spa.Common.CancellationTokenSource;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using Ellavan.Common.Logger.Client;
using Ellavan.Common.Logger.ObjectModel;
using Ellavan.Common.Logger.ObjectModel.HeaderFormatting;
using Ellavan.SQLA.Collector.Common;
using Ellavan.SQLA.Collector.Configuration;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Library;
using OT = Ellavan.Common.Logger.ObjectModel;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        // Declared outside the try so the finally block can stop whichever helpers were started
        // before a failure; null means not started.
        Watcher watcher = null;
        ShutdownWatcher helpProcessing = null;

        try
        {
            // Created only for its constructor's effect; the instance is not kept.
            new UnhandledExceptionHandler();

            var args_analyzer = new CommandLineParser(args);

            // With no arguments only a default listener is added and usage is printed; the finally
            // block then finds both helpers still null.
            if (!args_analyzer.HasArguments())
            {
                AddLogListener();

                args_analyzer.PrintUsage();
                return;
            }

            string sitName = args_analyzer.GetFirstArgument();
            var taskContext = args_analyzer.Parse();

            AddLogListener(sitName, taskContext.GetTaskType());
            
            args_analyzer.PrintUsage();

            var cancellationTokenSource = new CancellationTokenSource();

            // When no handle is returned no ShutdownWatcher is created, so nothing here signals
            // the token.
            var exitEvent = EventHandleResolver.OpenInheritedEventHandle();

            if (exitEvent != null)
            {
                helpProcessing = new ShutdownWatcher(cancellationTokenSource, exitEvent);
                helpProcessing.Start();
            }

            const int watcherPeriod4Debug = 60000;

            watcher = new Watcher(watcherPeriod4Debug);
            watcher.Start();

            // May return null; ApplyLoggerSettings ignores a null section, and the job receives it
            // unchanged.
            var configSection = LoadConfigSection();

            ApplyLoggerSettings(configSection, taskContext.GetTaskType());

            // The using block disposes the job even when Run throws; that exception is then logged
            // by the catch below.
            using (var processor = new AuditCollectionJob(sitName, taskContext, configSection, cancellationTokenSource.Token))
            {
                processor.Run();
            }
        }
        catch (Exception e)
        {
            // Any failure is only logged, so Main still returns normally after the finally block.
            Trace.TraceError(string.Format(StringTable.Get(-128507405), e));
        }
        finally
        {
            if (null != helpProcessing)
            {
                helpProcessing.Stop();
            }

            if (null != watcher)
            {
                watcher.Stop();

                Trace.TraceInformation(StringTable.Get(-128507431));
            }
        }
    }

    private static ConfigSectionHandler LoadConfigSection()
    {
        ConfigSectionHandler section = null;

        try
        {
            // A failed lookup or cast is caught below and logged as a warning, and null is
            // returned.
            section = (ConfigSectionHandler)ConfigurationManager.GetSection(StringTable.Get(-128507515));
            string debugString = string.Format(StringTable.Get(-128507506), section);

            Trace.TraceInformation(debugString);
        }
        catch (Exception e)
        {
            Trace.TraceWarning(string.Format(StringTable.Get(-128507275), e));
        }

        return section;
    }

    private static void AddLogListener()
    {
        var logConfig = new DirectoryListenerInfo() { Path = GetLogPath() };

        Logger.AddDirectoryListener(logConfig);
    }

    private static void AddLogListener(string sitName, TaskType taskType)
    {
        // Without a name the listener falls back to the default one, with no name and no Status
        // header settings.
        if (string.IsNullOrEmpty(sitName))
        {
            AddLogListener();

            return;
        }

        string taskSuffix = GetTaskSuffix(taskType);

        // The name is the assembly name, the first argument and, only when the task suffix is
        // non-empty, a second bracketed part holding that suffix.
        string name = Assembly.GetExecutingAssembly().GetName().Name +
                      StringTable.Get(-128507297) + sitName + StringTable.Get(-128507354) +
                      (!string.IsNullOrEmpty(taskSuffix) ? StringTable.Get(-128510777) + taskSuffix + StringTable.Get(-128507354) : string.Empty);

        var logConfig = new DirectoryListenerInfo { Name = name, Path = GetLogPath() };

        // Status listeners write a header when the message type differs from the previous message
        // and start at Info level.
        if (taskType == TaskType.Status)
        {
            logConfig.HeaderOptions = new HeaderOptions(HeaderConditions.DifferentTypeFromPreviousMessage,
                new DefaultHeaderMessageProvider());
            logConfig.Level = OT.TraceLevel.Info;
        }

        Logger.AddDirectoryListener(logConfig);
    }
    
    private static string GetTaskSuffix(TaskType taskType)
    {
        switch (taskType)
        {
            case TaskType.Daily:
                return StringTable.Get(-128507346);

            case TaskType.Sync:
                return StringTable.Get(-128507338);

            case TaskType.Status:
                return StringTable.Get(-128507330);
        }

        // Any other task type gets no suffix, which drops the optional part of the listener name.
        return string.Empty;
    }
    
    private static void ApplyLoggerSettings(ConfigSectionHandler configSection, TaskType taskType)
    {
        if (configSection == null || configSection.LoggerConfiguration == null)
        {
            return;
        }

        var loggerInfo = configSection.LoggerConfiguration;

        Logger.UpdateDirectoryListener(loggerInfo.FilesCount, loggerInfo.LogSize);

        // For a hidden Status log the level update is skipped, leaving the level set when the
        // listener was added.
        if (taskType == TaskType.Status && loggerInfo.HideStatusLog)
        {
            return;
        }

        try
        {
            // Enum.Parse throws on a null or unknown name; the empty catch then leaves the current
            // level in place.
            var debugLvl = (OT.TraceLevel)Enum.Parse(typeof(OT.TraceLevel), loggerInfo.Level);
            //set debug level
            Logger.Update(debugLvl);
        }
        catch (Exception)
        {
        }
    }

    private static string GetLogPath()
    {
        string logPath = ConfigurationHelper.GetLogPath();
        return logPath;
    }
}

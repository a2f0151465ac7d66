/*
 * Runs one named task through a client and logs the run. ReportTaskRunner registers a single
 * ExecuteStep. When ExecuteStep runs, it opens a log section, logs the task name, and passes the
 * same name to the writer's client. TaskBase builds that writer from the options' address and
 * account. Its OpenSection picks a console or file log writer, registers it, and logs the version.
 */
using System;
using System.IO;

internal sealed class ReportTaskRunner : TaskBase {
    public ReportTaskRunner() : base(StringResolver.GetString(-1851560923), StringResolver.GetString(-1851560490)) {
        AddCommand(new ExecuteStep());
    }

    private sealed class ExecuteStep : TaskBase {
        private readonly StringConfigSetting taskName = new StringConfigSetting();

        public ExecuteStep() : base(StringResolver.GetString(-1851560839), StringResolver.GetString(-1851560854)) {
            // Registers the inherited log options and writer together with this step's task name
            // setting.
            AddOption(options);
            AddOption(writer);
            AddOption(taskName);
        }

        /// <summary>
        /// Returns 0 only when Execute succeeds. A failure is logged at debug level with its
        /// exception and then rethrown unchanged. The scope and the section writer are disposed
        /// either way.
        /// </summary>
        public override int GetCount() {
            using (OpenSection()) {
                using (new Log.LogScope(StringResolver.GetString(-1851560940), Log.LogLevel.Info)) {
                    try {
                        string message = StringResolver.GetString(-1851569869) + taskName.NameSetting.GetValue();
                        Log.LogInfo((object)message);
                        writer.GetClient().Execute(taskName.NameSetting.GetValue());
                    } catch (Exception ex) {
                        Log.LogDebug(new object[] { StringResolver.GetString(-1851560898), ex });
                        throw;
                    }
                }
            }
            return 0;
        }
    }
}

internal class TaskBase : CounterSetting {
    protected readonly FileWriter writer;
    protected readonly LogOptions options = new LogOptions();

    public TaskBase(string name, string description) : base(name, description) {
        // Field initializers run before this body, so options already exists and its address and
        // account are read here.
        writer = new FileWriter(options.Address, options.Account);
    }

    private static string GetDefaultLogPath() {
        string format = StringResolver.GetString(-1851560816);
        string executableName = EnvironmentHelper.GetExecutableName();
        DateTime now = DateTime.Now;
        // The default name is built from the executable name and the current local time, and the
        // file goes in the temp directory.
        string fileName = string.Format(format, (object)executableName, (object)now.ToString(StringResolver.GetString(-1851560770)));
        return Path.Combine(Path.GetTempPath(), fileName);
    }

    private static void LogVersion() {
        Log.LogInfo((object)(StringResolver.GetString(-1851560789) + EnvironmentHelper.GetVersion()?.ToString()));
    }

    /// <summary>
    /// ExecuteStep wraps the returned writer in a using block.
    /// </summary>
    protected Log.ILogWriter OpenSection() {
        Log.ILogWriter logWriter = CreateWriter();
        Log.Writers.Add(logWriter);
        LogVersion();
        return logWriter;
    }

    private Log.ILogWriter CreateWriter() {
        Log.Fields.Add(Log.LogField.Timestamp);
        Log.Fields.Add(Log.LogField.Level);
        // The default path is used only when no log file was set.
        if (!options.LogFile.IsValueSet()) {
            options.LogFile.SetValue(GetDefaultLogPath());
        }
        Log.ILogWriter logWriter;
        // One reserved value sends output to the console instead of a file.
        if (options.LogFile.GetValue() == StringResolver.GetString(-1851560895)) {
            logWriter = new Log.ConsoleLogWriter();
        } else {
            string directory = Path.GetDirectoryName(options.LogFile.GetValue());
            // A bare file name gives an empty directory, so nothing is created.
            if (directory.Length != 0) {
                Directory.CreateDirectory(directory);
            }
            logWriter = new Log.FileLogWriter(options.LogFile.GetValue());
        }
        return logWriter;
    }
}

using log4net;
using log4net.Config;
using log4net.Util;

using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Logging;

/// <summary>
/// Interface log appender implenetation.
/// </summary>
internal sealed class LogAppender : ILogAppender
{
    /// <summary>
    /// Shared "Application" logger with a second filter by the configured verbosity on top of
    /// log4net's own levels.
    /// </summary>
    private readonly ILog log;
    private readonly VerbosityLevel level;

    public LogAppender(ISettings settings)
    {
        this.log = LogManager.GetLogger("Application");
        // Loads log4net settings from the application config file; each new instance configures
        // again.
        XmlConfigurator.Configure();
        // Null values in log output are printed as empty text.
        SystemInfo.NullText = string.Empty;
        this.level = settings.LogVerbosity;
    }

    /// <summary>
    /// Debug logging function.
    /// </summary>
    /// <param name="message"> The message.</param>
    public void Debug(string message)
    {
        // Levels are compared as ordered values: a message is written only when the configured
        // level is at or above the message's own level, so Debug needs the highest setting.
        if (this.level >= VerbosityLevel.Debug)
        {
            this.log.Debug(message);
        }
    }

    /// <summary>
    /// Error logging function.
    /// </summary>
    /// <param name="message"> The message.</param>
    public void Error(string message)
    {
        if (this.level >= VerbosityLevel.Error)
        {
            this.log.Error(message);
        }
    }

    /// <summary>
    /// Fatal error logging function.
    /// </summary>
    /// <param name="message"> The message.</param>
    public void Fatal(string message)
    {
        if (this.level >= VerbosityLevel.Fatal)
        {
            this.log.Fatal(message);
        }
    }

    /// <summary>
    /// Info logging function.
    /// </summary>
    /// <param name="message"> The message.</param>
    public void Info(string message)
    {
        if (this.level >= VerbosityLevel.Info)
        {
            this.log.Info(message);
        }
    }

    /// <summary>
    /// Warning logging function.
    /// </summary>
    /// <param name="message"> The message.</param>
    public void Warning(string message)
    {
        if (this.level >= VerbosityLevel.Warning)
        {
            this.log.Warn(message);
        }
    }
}

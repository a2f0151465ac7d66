namespace EllaVan.ChangeReporterConfigurator
{
    /// <summary>
    /// Contract for logging a start, an end and error messages, plain or formatted.
    /// </summary>
    public interface IEventLogger
    {
        void LogStart();
        void LogEnd();
        void LogError(string message);
        void LogError(string format, params object[] args);
    }
}

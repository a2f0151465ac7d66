namespace UAVR.Common
{
    /// <summary>
    /// Named logger of the UAVR components; messages take string.Format arguments.
    /// </summary>
    public interface ILogger
    {
        void Debug(string format, params object[] args);

        void Info(string format, params object[] args);

        void Warning(string format, params object[] args);

        void Error(string message, System.Exception exception);
    }
}

/*
 * Lists the five levels a log target must handle; Logger forwards each call to every registered
 * appender.
 */
namespace Ellavan.ALE.Infrastructure.API.Logging
{
    public interface ILogAppender
    {
        void Debug(string message);

        void Info(string message);

        void Error(string message);

        void Fatal(string message);

        void Warning(string message);
    }
}

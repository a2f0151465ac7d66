/*
 * Gives callers the application folder and its working folders as read-only path strings; none can
 * be changed through this interface.
 */
namespace Ellavan.ALE.Infrastructure.API.Application
{
    public interface IApplicationDirectory
    {
        string ApplicationFolder { get; }

        string LogsFolder { get; }

        string ResultsFolder { get; }

        string ExaminersFolder { get; }

        string LibrariesFolder { get; }

        string CommonFolder { get; }
    }
}

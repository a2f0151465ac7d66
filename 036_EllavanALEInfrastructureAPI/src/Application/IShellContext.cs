/*
 * Runs the application with a string array of parameters and reports the outcome as a RunResult
 * value.
 */
namespace Ellavan.ALE.Infrastructure.API.Application
{
    public interface IShellContext
    {
        RunResult Run(string[] parameters);
    }

    public enum RunResult
    {
        NoError = 0,
        UserInputError,
        ExaminingError,
        LicenseError,
    }
}

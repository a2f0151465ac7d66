/*
 * Runs one headless pass of the lockout examination. It checks the license first, then copies
 * parsed command-line values into the user-input view model. It then runs the state holder's
 * examine command synchronously and maps each point where the run can stop to a RunResult. Parsing
 * comes before the first HasErrors check, so any error raised by the assigned values is seen
 * before the examination starts.
 */
using System;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.ViewModels.Common;
using Ellavan.ALE.Services.API;

internal sealed class ApplicationRunner
{
    private readonly ILicenseViewModel licenseInfo;
    private readonly IUserInputViewModel userInput;
    private readonly IStateHolder stateHolder;
    private readonly ICommandLineParser commandLineParser;

    public ApplicationRunner(ILicenseViewModel injectedLicenseInfo, IUserInputViewModel injectedUserInput, IStateHolder injectedStateHolder, ICommandLineParser injectedCommandLineParser)
    {
        this.stateHolder = injectedStateHolder;
        this.commandLineParser = injectedCommandLineParser;
        this.licenseInfo = injectedLicenseInfo;
        this.userInput = injectedUserInput;
    }

    public RunResult Execute(string[] commandLineArgs)
    {
        // Only a license with exactly zero remaining days stops the run here, before any argument
        // is parsed; every other value passes this check.
        if (this.licenseInfo.LicenseRemainingDays == 0) return RunResult.LicenseError;

        ParseCommandLineArgs(commandLineArgs);

        if (this.userInput.HasErrors) return RunResult.UserInputError;

        try
        {
            // Wait blocks until the asynchronous examination ends and wraps any exception in an
            // AggregateException, which is mapped to ExaminingError.
            this.stateHolder.ExamineCommand.ExecuteAsync().Wait();
        }
        catch (AggregateException)
        {
            return RunResult.ExaminingError;
        }

        // A fault recorded on the command's Execution, without an exception coming out of Wait,
        // still yields ExaminingError.
        if (this.stateHolder.ExamineCommand.Execution.IsFaulted) return RunResult.ExaminingError;

        // Input errors or a non-empty ServiceError present after the examination are reported as
        // UserInputError, even though the command itself completed.
        if (this.userInput.HasErrors || !string.IsNullOrEmpty(this.userInput.ServiceError)) return RunResult.UserInputError;

        return RunResult.NoError;
    }

    private void ParseCommandLineArgs(string[] commandLineArgs)
    {
        var parsedArgs = this.commandLineParser.Parse(commandLineArgs);
        this.userInput.UserName = parsedArgs.UserName;

        // An admin name switches IsCurrentExaminer off and copies the admin credentials; without
        // one, those properties keep their current values.
        if (parsedArgs.AdminName != null)
        {
            this.userInput.IsCurrentExaminer = false;
            this.userInput.AdminName = parsedArgs.AdminName;
            this.userInput.AdminPassword = parsedArgs.AdminPassword;
        }

        // A null range leaves the existing ExaminingDaysRange unchanged.
        if (parsedArgs.ExaminingRange != null)
        {
            this.userInput.ExaminingDaysRange = parsedArgs.ExaminingRange;
        }
    }
}

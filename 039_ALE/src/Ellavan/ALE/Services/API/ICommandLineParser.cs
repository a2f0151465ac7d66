/*
 * Declares the contract that turns raw process arguments into a CommandLineArguments object.
 */
namespace Ellavan.ALE.Services.API
{
    public interface ICommandLineParser
    {
        CommandLineArguments Parse(string[] args);
    }
}

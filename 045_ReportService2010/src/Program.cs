/// <summary>
/// The program's start: the command tree (the report deployment and the task runner below the program's own
/// usage), run as the arguments name it.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        CounterSetting program = new CounterSetting(EnvironmentHelper.GetExecutableName(), string.Empty);
        program.AddCommand(new ReportDeployer());
        program.AddCommand(new ReportTaskRunner());
        return program.Run(args, 0);
    }
}

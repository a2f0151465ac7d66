/*
 * Reads the Collector's argument array. The first argument is exposed on its own, and Parse turns
 * the remaining two-character switches into a TaskContext. Task-type switches overwrite one
 * another, so the last of -a, -d or -u wins. Operation switches are ORed together as flags, so -s
 * -m yields Snapshot | SendMail. Unknown or malformed tokens are skipped without error.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.SQLA.Collector.Common;

/// <summary>
/// Parse Collector arguments.
/// </summary>
internal sealed class CommandLineParser
{
    /// <summary>
    /// Create CommandLineParser for command line arguments.
    /// </summary>
    public CommandLineParser(string[] args)
    {
        _args = args;
    }

    /// <summary>
    /// Returns true if any command line parameters are presented.
    /// </summary>
    public bool HasArguments()
    {
        return _args.Length > 0;
    }

    /// <summary>
    /// Returns the first command line argument.
    /// </summary>
    public string GetFirstArgument()
    {
        // Check HasArguments first, since an empty array makes this throw
        // IndexOutOfRangeException.
        return _args[0];
    }

    /// <summary>
    /// Parse command line arguments.
    /// </summary>
    public TaskContext Parse()
    {
        var options = new TaskContext();

        // Starts at index 1 because the first argument is read through GetFirstArgument and is
        // never treated as a switch.
        for (var i = 1; i < _args.Length; i++)
        {
            // Only tokens of exactly two characters that start with '-' count, so "-sm" or "/s"
            // are ignored.
            if (!(_args[i].Length == 2 && _args[i][0] == '-'))
                continue;

            switch (_args[i][1])
            {
                case 'a':
                    options.SetTaskType(TaskType.Sync);
                    break;
                case 'd':
                    options.SetTaskType(TaskType.Daily);
                    break;
                case 's':
                    options.SetOperationType(options.GetOperationType() | OperationType.Snapshot);
                    break;
                case 'm':
                    options.SetOperationType(options.GetOperationType() | OperationType.SendMail);
                    break;
                case 'l':
                    options.SetOperationType(options.GetOperationType() | OperationType.Logons);
                    break;
                case 'z':
                    options.SetOperationType(options.GetOperationType() | OperationType.Dml);
                    break;
                case 'r':
                    options.SetOperationType(options.GetOperationType() | OperationType.RestoreBackup);
                    break;
                case 'i':
                    options.SetOperationType(options.GetOperationType() | OperationType.ForceSit);
                    break;
                case 'u':
                    options.SetTaskType(TaskType.Status);
                    break;
            }
        }

        return options;
    }

    /// <summary>
    /// Log recieved arguments.
    /// </summary>
    public void PrintUsage()
    {
        // A null array is logged as a placeholder instead of making String.Join fail.
        var args = (_args != null) ? String.Join(@" ", _args) : @"<none>";
        Trace.TraceInformation(StringTable.Get(-128508803) + args);
    }

    private readonly string[] _args;
}

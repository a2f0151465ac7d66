/*
 * Wraps the process arguments and answers two flag checks by exact, case-sensitive element match.
 * A null array gives false for both.
 */
using System;
using System.Linq;
using Ellavan.SQLA.Sit.Manager;

sealed class CommandLineArguments
{          
    readonly string[] args;

    public CommandLineArguments(string[] args)
    {
        this.args = args;
    }

    public bool ShouldWaitForDebugger()
    {
        return this.args?.Contains("-debug") == true;
    }

    public bool IsCommandLineMode()
    {
        return args?.Contains(Forcer.CommandLineMark) == true;
    }
}

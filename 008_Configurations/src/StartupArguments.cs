/*
 * Holds the target name and three task flags for a process start; Parse builds them from the
 * command-line arguments.
 */
using System;

internal sealed partial class StartupArguments
{
    private string _targetName;
    private bool _isRemoteDailyTask;
    private bool _isCalculateStatusTask;
    private bool _isForced;

    private StartupArguments(string targetName, bool isRemoteDailyTask, bool isCalculateStatusTask, bool isForced)
    {
        SetTargetName(targetName);
        SetIsRemoteDailyTask(isRemoteDailyTask);
        SetIsCalculateStatusTask(isCalculateStatusTask);
        SetIsForced(isForced);
    }

    public string GetTargetName ()
    {
        return _targetName;
    }

    private void SetTargetName(string value)
    {
        _targetName = value;
    }

    public bool GetIsRemoteDailyTask()
    {
        return _isRemoteDailyTask;
    }

    private void SetIsRemoteDailyTask(bool value)
    {
        _isRemoteDailyTask = value;
    }

    public bool GetIsCalculateStatusTask()
    {
        return _isCalculateStatusTask;
    }

    private void SetIsCalculateStatusTask(bool value)
    {
        _isCalculateStatusTask = value;
    }

    public bool GetIsForced()
    {
        return _isForced;
    }

    private void SetIsForced(bool value)
    {
        _isForced = value;
    }

    /// <summary>
    /// One argument gives just the target name through the one-argument constructor. With two
    /// arguments, the second is compared case-insensitively against three resource strings. Stale
    /// collector processing sets only the remote flag, daily task ex sets remote and forced, and
    /// daily task sets only calculate status. Any other count or second value throws
    /// ArgumentException naming args.
    /// </summary>
    public static StartupArguments Parse(string[] args)
    {
        if (args.Length > 0 && args.Length == 1)
        {
            return new StartupArguments(args[0]);
        }

        if ((args.Length == 2) && (args[1].Equals(Properties.Resources.IsForStaleCollectorProcessing, StringComparison.OrdinalIgnoreCase)))
        {
            return new StartupArguments(args[0], true, false, false);
        }

        if ((args.Length == 2) && (args[1].Equals(Properties.Resources.IsForDailyTaskEx, StringComparison.OrdinalIgnoreCase)))
        {
            return new StartupArguments(args[0], true, false, true);
        }

        if ((args.Length == 2) && (args[1].Equals(Properties.Resources.IsForDailyTask, StringComparison.OrdinalIgnoreCase)))
        {
            return new StartupArguments(args[0], false, true, false);
        }

        throw new ArgumentException(Ellavan.Spa.Common.Core.Properties.Resources.InvalidStartupParameters, "args");
    }
}

/*
 * Wraps the raw process arguments and answers questions about them: whether a flag word appears
 * anywhere, with leading dashes stripped and case ignored, and whether the first argument is a
 * Guid target. It also traces the argument list.
 */
using System;
using System.Diagnostics;
using System.Linq;

internal sealed class CommandLine
{
    private readonly string[] _args;

    public CommandLine(string[] args)
    {
        _args = args;
    }

    public bool HasOptionFlag()
    {
        if (_args.Length > 0)
        {
            return _args.Any(item => "ZeroStateInTime".Equals(item.TrimStart('-'), StringComparison.InvariantCultureIgnoreCase));
        }

        return false;
    }

    public bool HasNoSessionOption()
    {
        if (_args.Length > 0)
        {
            return _args.Any(item => "CleanUpData".Equals(item.TrimStart('-'), StringComparison.InvariantCultureIgnoreCase));
        }

        return false;
    }

    /// <summary>
    /// Empty arguments are valid, and either flag word makes the list valid whatever the first
    /// argument is; otherwise the first argument must parse as a Guid. For example, "-cleanupdata"
    /// passes and "abc" fails.
    /// </summary>
    public bool HasValidTarget()
    {
        if (_args.Length == 0) return true;

        if (HasOptionFlag())
        {
            return true;
        }

        if (HasNoSessionOption())
        {
            return true;
        }

        Guid groupGuid;
        return Guid.TryParse(_args[0], out groupGuid);
    }

    /// <summary>
    /// Returns the first argument unchanged, but only when it parses as a Guid; flags yield null.
    /// </summary>
    public string GetTargetId()
    {
        if (_args.Length == 0) return null;

        Guid groupGuid;
        return Guid.TryParse(_args[0], out groupGuid)
                   ? _args[0]
                   : null;
    }

    public void LogArguments(bool isInvalid)
    {
        var argumentList = _args != null ? string.Join(" ", _args) : "<none>";

        const string Prefix = "Zero session generator started ";
        var state = isInvalid
                        ? "with invalid argument(s) list"
                        : "with argument(s) list";

        Trace.TraceInformation(Prefix + state + ": " + argumentList);
    }
}

using System;
using System.Collections.Generic;

namespace GPReportingLib.CommandLine
{
    /// <summary>
    /// Include: only the listed policies. Exclude: every policy but the listed ones.
    /// </summary>
    public enum PolicyIdCmdActionType
    {
        Include,
        Exclude
    }

    public sealed class PolicyIdCmdArgumentContainer
    {
        public List<Guid> PolicyIdList { get; } = new List<Guid>();

        public PolicyIdCmdActionType CmdTypeArgument { get; set; }
    }
}

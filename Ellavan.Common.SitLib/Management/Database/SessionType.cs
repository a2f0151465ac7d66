using System;

namespace Ellavan.Common.SitLib.Management.Database
{
    /// <summary>
    /// Kinds of state-in-time session: a collected one (Real), the current state of a collection
    /// (State) and the empty state it starts from (ZeroState).
    /// </summary>
    [Flags]
    public enum SessionType
    {
        Real = 1,
        State = 2,
        ZeroState = 4
    }
}

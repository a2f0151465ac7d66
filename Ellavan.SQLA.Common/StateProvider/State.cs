using System;

namespace Ellavan.SQLA.Common.StateProvider
{
    /// <summary>
    /// A task's or a target's state; a task's state combines its targets' (flags).
    /// </summary>
    [Flags]
    public enum State
    {
        None = 0,
        Normal = None,
        Warning = 1,
        Error = 2,
        Critical = Error
    }
}

using System;

namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// Stands for the parameter or result of an operation that has none.
    /// </summary>
    [Serializable]
    public sealed class NotRequired
    {
    }
}

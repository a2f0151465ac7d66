using System;

namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// Marks an operation a peer may ask for over an authenticated session.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ApprovedSecureOperation : Attribute
    {
    }
}

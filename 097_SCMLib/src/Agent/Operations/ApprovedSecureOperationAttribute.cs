using System;
using System.Collections.Generic;

namespace SCMLib.Agent.Operations
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApprovedSecureOperationAttribute : Attribute
    {
    }
}

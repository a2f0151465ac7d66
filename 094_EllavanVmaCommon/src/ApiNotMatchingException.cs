using System;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// vCenter answered in a form this collector does not know. Written from its caller.
    /// </summary>
    public class ApiNotMatchingException : Exception
    {
        public ApiNotMatchingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

using System;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// A failure already written to the health log as an error; callers only trace it. Written from
    /// its callers (093's change processor throws it, 016's snapshot job catches it).
    /// </summary>
    public class CommonErrorException : Exception
    {
        public CommonErrorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

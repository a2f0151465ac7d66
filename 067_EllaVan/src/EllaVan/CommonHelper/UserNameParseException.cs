using System;

namespace EllaVan.CommonHelper
{
    /// <summary>
    /// Thrown by <see cref="UserNameParser"/> for a name it cannot split.
    /// </summary>
    public class UserNameParseException : Exception
    {
        public UserNameParseException(string message)
            : base(message)
        {
        }
    }
}

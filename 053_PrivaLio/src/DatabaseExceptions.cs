using System;

namespace PrivaLio
{
    /// <summary>
    /// The product database is not on the server.
    /// </summary>
    public class DatabaseNotExistsException : Exception
    {
        public DatabaseNotExistsException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The product database is of a version this product cannot work with.
    /// </summary>
    public class IncompatibleDatabaseException : Exception
    {
        public IncompatibleDatabaseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The stack trace held no frame to take a value from.
    /// </summary>
    public class StackFullException : Exception
    {
        public StackFullException(string message) : base(message)
        {
        }
    }
}

using System;

namespace Ellavan.DatabaseInterop
{
    /// <summary>
    /// Thrown when the version stored in a database differs from the collector's database version.
    /// </summary>
    public class InvalidDatabaseVersionException : Exception
    {
        public InvalidDatabaseVersionException(string database, string server)
            : base(string.Format("Database \"{0}\" on SQL Server \"{1}\" has a version this collector does not support.", database, server))
        {
        }
    }
}

/*
 * Defines an exception that carries a message and an optional SqlException, exposing the latter
 * through a typed property; two static helpers build and throw it.
 */
using System;
using System.Data.SqlClient;


namespace Ellavan.DatabaseInterop
{
    public class DatabaseSqlException : Exception
    {
        public DatabaseSqlException(string message, SqlException innerException)
            : base(message, innerException)
        {
            this.SqlException = innerException;
        }

        public SqlException SqlException { get; private set; }

        public static void ThrowDatabaseSqlException(string message)
        {
            // No inner exception is passed, so the SqlException property is null here.
            throw new DatabaseSqlException(message, null);
        }

        public static void ThrowDatabaseSqlException(string message, SqlException innerException)
        {
            throw new DatabaseSqlException(message, innerException);
        }
    }
}

/*
 * An immutable pair of SQL Server instance name and database name, used as the dictionary key that
 * groups bulk clients. Equality and hashing use both strings, compared ordinally, and either may
 * be null.
 */
using System;

namespace SCMLib.StaticReports
{
    public class BulkStateContext
    {
        private readonly string _sqlServerInstance;
        private readonly string _databaseName;

        public BulkStateContext(string sqlServerName, string databaseName)
        {
            _databaseName = databaseName;
            _sqlServerInstance = sqlServerName;
        }

        public string DatabaseName { get { return _databaseName; } }

        public string SqlServerName { get { return _sqlServerInstance; } }

        public override string ToString()
        {
            var retVal = "SQL Server : " + SqlServerName + " Database : " + DatabaseName;
            return retVal;
        }

        /// <summary>
        /// string.Equals is ordinal and case-sensitive, so "DB" and "db" are different contexts;
        /// two null names are equal.
        /// </summary>
        protected bool Equals(BulkStateContext other)
        {
            if (string.Equals(_sqlServerInstance, other._sqlServerInstance))
                return string.Equals(_databaseName, other._databaseName);

            return false;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact-type check means an instance of a derived class never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((BulkStateContext) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null name contributes 0, and unchecked lets the multiply by 397 wrap on
                // overflow instead of throwing.
                return ((_sqlServerInstance != null ? _sqlServerInstance.GetHashCode() : 0) * 397) ^ (_databaseName != null ? _databaseName.GetHashCode() : 0);
            }
        }
    }
}

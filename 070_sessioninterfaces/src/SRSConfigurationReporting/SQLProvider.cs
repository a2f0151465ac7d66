/*
 * Holds the ADO.NET provider invariant name for SQL Server as a mutable static.
 */
namespace sessioninterfaces.SRSConfigurationReporting
{
    public static class SQLProvider
    {
        public static string sProvider = "System.Data.SqlClient";
    }
}

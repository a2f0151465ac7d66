/*
 * Small T-SQL string helpers: a millisecond-precision date literal and a test for the four system
 * database names.
 */
using System;

namespace Ellavan.SQLA.Library.Helpers
{
    public class TSQLHelper
    {
        public static string ConvertDateTime(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }
        public static bool IsSystemDb(String dbname)
        {
            if (dbname != "msdb" && dbname != "model" && dbname != "master")
                return dbname == "tempdb";
            return true;
        }
    }
}

/*
 * Provider name DatabaseToolsFactory passes to each DatabaseOperator it creates.
 */
namespace SCMLib.StateInTime.StateInTimeUpload
{
    public static class SQLProvider
    {
        public static string sProvider = "System.Data.SqlClient";
    }
}

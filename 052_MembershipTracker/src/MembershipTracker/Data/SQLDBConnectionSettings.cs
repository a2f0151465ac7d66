/*
 * Carries the connection string and command timeout passed to UploadToSSRSDB.
 */
namespace MembershipTracker.Data
{
    public class SQLDBConnectionSettings
    {
        public string ConnectionString { get; set; }

        public int CommandTimeout { get; set; }
    }
}

/*
 * Adds a database name to a snapshot task, so the task carries a server and one database.
 */
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.SnapshotTask
{
    public class DatabaseSnapshotTask : SnapshotTask
    {
        #region private properties
        private string databaseName;
        #endregion
        #region public properties
        public string DatabaseName { get { return databaseName; } set { databaseName = value;} }
        #endregion
    }
}

/*
 * Lists the kinds of snapshot detail and defines collectors that gather one kind, reporting items
 * and errors through events. The factory builds server-level collectors from a type,
 * database-level ones from a type plus database name.
 */
using System;
using Ellavan.SQLA.Library.SQLSnapshot.Common;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common {
    /// <summary>
    /// Values follow declaration order, Server_Instance 0 to SQLAgent_Jobs_Schedules 23, so
    /// inserting a member shifts all later values.
    /// </summary>
    public enum DetailsType {
        Server_Instance,
        Database,
        Login,
        Server_Role,
        Credential,
        DB_User,
        DB_Db_Role,
        DB_App_Role,
        DB_Schema,
        DB_Table,
        DB_View,
        DB_Column,
        DB_StoredProcedure,
        DB_ViewColumn,
        DB_ViewIndex,
        DB_ViewIndexColumn,
        DB_TableIndexes,
        DB_TableConstraints,
        DB_TableKeys,
        DB_TableTriggers,
        DB_Functions,
        SQLAgent_Job,
        SQLAgent_Job_Step,
        SQLAgent_Jobs_Schedules
    }
}

namespace Ellavan.SQLA.Library.SQLSnapshot.Interfaces {
    public interface ISnapshotObjectCollector {
        /// <summary>
        /// Attach CollectDetail and CollectError handlers before calling this, since an event
        /// reaches only subscribers already attached.
        /// </summary>
        void Collect();
        event EventHandler<CollectDetailEventArgs> CollectDetail;
        event EventHandler<CollectErrorEventArgs> CollectError;
    }

    public interface ISnapshotObjectCollectorFactory {
        ISnapshotObjectCollector CreateServerObjectCollector(DetailsType type);
        ISnapshotObjectCollector CreateDatabaseObjectCollector(DetailsType type, string dbname);
    }
}

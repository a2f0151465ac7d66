/*
 * Hands out snapshot tasks from one queue guarded by a lock, so several consumers can take work
 * while new tasks are added. The constructor splits the requested detail types into server-level
 * and database-level sets and queues the server tasks at once. Each DatabaseDetail later passed to
 * ProcessDetail adds one task per database-level type for that database. GetTask returns false
 * once the queue is empty, even though later details may still add more tasks.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.SQLSnapshot.Common;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;
using Ellavan.SQLA.Library.SQLSnapshot.Common.SnapshotTask;
using Ellavan.SQLA.Library.SQLSnapshot.Interfaces;

namespace Ellavan.SQLA.Library.SQLSnapshot
{
    public class SnapshotTaskProvider : ISnapshotTaskProvider, ISnapshotDetailProcessor
    {
        /// <summary>
        /// Every read and write of tasks goes through this lock, so enqueue and dequeue from
        /// different threads never overlap.
        /// </summary>
        private readonly object tasks_lock = new object();
        private readonly Queue<SnapshotTask> tasks = new Queue<SnapshotTask>();

        private readonly IServer server;
        private readonly IEnumerable<DetailsType> serverObjTypes;
        /// <summary>
        /// Server-wide types used when the server is not an availability group member.
        /// </summary>
        private readonly HashSet<DetailsType> serverLevelDetails = new HashSet<DetailsType>
        {
            DetailsType.Server_Instance,
            DetailsType.Database,
            DetailsType.Login,
            DetailsType.Server_Role,
            DetailsType.Credential,
            DetailsType.SQLAgent_Job,
            DetailsType.SQLAgent_Job_Step,
            DetailsType.SQLAgent_Jobs_Schedules,
        };
        private readonly IEnumerable<DetailsType> databaseObjTypes;
        /// <summary>
        /// When the server is an availability group member, only Database is kept from the
        /// server-level request.
        /// </summary>
        private readonly HashSet<DetailsType> databaseLevelDetails = new HashSet<DetailsType>
        {
            DetailsType.Database,
        };
        /// <summary>
        /// Types that become per-database tasks; a requested type outside both filters produces no
        /// task.
        /// </summary>
        private readonly HashSet<DetailsType> databaseDetails = new HashSet<DetailsType>
        {
            DetailsType.DB_User,
            DetailsType.DB_Db_Role,
            DetailsType.DB_App_Role,
            DetailsType.DB_Schema,
            DetailsType.DB_Table,
            DetailsType.DB_View,
            DetailsType.DB_Column,
            DetailsType.DB_StoredProcedure,
            DetailsType.DB_ViewColumn,
            DetailsType.DB_ViewIndex,
            DetailsType.DB_ViewIndexColumn,
            DetailsType.DB_TableIndexes,
            DetailsType.DB_TableConstraints,
            DetailsType.DB_TableKeys,
            DetailsType.DB_TableTriggers,
            DetailsType.DB_Functions
        };

        public SnapshotTaskProvider(IServer server, IEnumerable<DetailsType> objTypes)
        {
            this.server = server;
            // Materialized once so the two filters below do not enumerate the caller's sequence
            // again.
            var objTypesCollection = objTypes.ToList();
            this.databaseObjTypes = DatabaseObjTypes(objTypesCollection);
            this.serverObjTypes = ServerObjTypes(objTypesCollection);

            // Example: request {Login, DB_Table, Database} on a non-member server queues Login and
            // Database now; each database name reported later gets one DB_Table task.
            IEnumerable<ServerSnapshotTask> serverTasks = CreateServerSnapshotTasks();
            Enqueue(serverTasks);
        }

        private IEnumerable<ServerSnapshotTask> CreateServerSnapshotTasks()
        {
            foreach(DetailsType detailsType in serverObjTypes)
            {
                yield return new ServerSnapshotTask()
                {
                    Server = server,
                    Type = detailsType
                };
            }
        }
        private IEnumerable<DatabaseSnapshotTask> CreateDatabseSnapshotTasks(string dbName)
        {
            foreach(DetailsType detailsType in databaseObjTypes)
            {
                yield return new DatabaseSnapshotTask()
                {
                    Server = server,
                    DatabaseName = dbName,
                    Type = detailsType
                };
            }
        }

        /// <summary>
        /// Lazy filter that keeps the caller's order; it runs again each time databaseObjTypes is
        /// enumerated, once per database detail.
        /// </summary>
        private IEnumerable<DetailsType> DatabaseObjTypes(IEnumerable<DetailsType> objTypes)
        {
            foreach(DetailsType objType in objTypes)
            {
                if(databaseDetails.Contains(objType))
                {
                    yield return objType;
                }
            }
        }
        private IEnumerable<DetailsType> ServerObjTypes(IEnumerable<DetailsType> objTypes)
        {
            // Because this is an iterator, IsAgMember is read when the sequence is enumerated, not
            // when it is created.
            var detailsTypes = (server.IsAgMember) ? databaseLevelDetails : serverLevelDetails;
            foreach(DetailsType objType in objTypes)
            {
                if(detailsTypes.Contains(objType))
                {
                    yield return objType;
                }
            }
        }
        private void Enqueue<T>(IEnumerable<T> enumerable)
            where T : SnapshotTask
        {
            // The lazy sequence is enumerated inside the lock, so each batch is created and queued
            // as one contiguous block.
            lock (tasks_lock)
            {
                foreach (T el in enumerable)
                {
                    tasks.Enqueue(el);
                }
            }
        }
        public bool GetTask(out SnapshotTask task)
        {
            // Assigned before the lock because an out parameter must be set on every return path.
            task = null;
            lock (tasks_lock)
            {
                if (tasks.Count > 0)
                {
                    task = tasks.Dequeue();
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public void ProcessDetail(Detail detail)
        {
            // Other detail kinds are ignored; only database results lead to further tasks.
            if (detail is DatabaseDetail)
            {
                ProcessDatabaseDetail((DatabaseDetail)detail);
            }
        }
        private void ProcessDatabaseDetail(DatabaseDetail dbDetail)
        {
            IEnumerable<DatabaseSnapshotTask> tasks = CreateDatabseSnapshotTasks(dbDetail.name);
            Enqueue(tasks);
        }
    }
}

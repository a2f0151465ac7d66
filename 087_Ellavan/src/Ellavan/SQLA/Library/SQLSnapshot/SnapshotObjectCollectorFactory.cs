/*
 * Builds the collector object for one kind of snapshot item on a single server, chosen by a
 * DetailsType value. Server-wide kinds go through CreateServerObjectCollector, while per-database
 * kinds go through CreateDatabaseObjectCollector, which also takes a database name. Every
 * collector receives the server name, omit list, command repository and cancellation token
 * captured when the factory was constructed. A kind with no mapping in the called method throws
 * InvalidOperationException instead of returning null.
 */
using System;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.SQLSnapshot.Common;
using Ellavan.SQLA.Library.SQLSnapshot.Interfaces;
using Ellavan.SQLA.Library.TxtConfig;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

namespace Ellavan.SQLA.Library.SQLSnapshot
{
	public class SnapshotObjectCollectorFactory : ISnapshotObjectCollectorFactory
	{
		/// <summary>
		/// Kept only so the Database arm can read the server's current Databases list each time a
		/// collector is made.
		/// </summary>
		private readonly IServer _server;

		/// <summary>
		/// Read once from server.Name in the constructor, so every collector gets that cached
		/// string instead of querying the server again.
		/// </summary>
		private readonly string _serverName;

		private readonly ICommandRepository _commandRepository;

		/// <summary>
		/// This aliased token type, not System.Threading's, is the single instance shared by every
		/// collector this factory creates.
		/// </summary>
		private readonly CancellationToken _cancellationToken;

		private readonly OmitStoreList _omitStore;

		public SnapshotObjectCollectorFactory(IServer server, OmitStoreList omitStore, ICommandRepository commandRepository, CancellationToken cancellationToken)
		{
			_server = server;
			// Dereferences server here, so a null server fails at construction, not at first
			// collector creation.
			_serverName = server.Name;
			_commandRepository = commandRepository;
			_omitStore = omitStore;
			_cancellationToken = cancellationToken;
		}

		public ISnapshotObjectCollector CreateServerObjectCollector(DetailsType type)
		{
			// Handles server-scope kinds only; a database kind such as DB_Table hits the default
			// arm and throws, so callers must choose the method matching the kind's scope. The
			// Database arm copies _server.Databases into a new HashSet on each call, so duplicate
			// names collapse to one and each collector gets its own set, taken at call time.
			return type switch
			{
				DetailsType.Login => new LoginObjectCollector(_serverName, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.Server_Role => new RoleDetailProvider(_serverName, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.Server_Instance => new ServerDetailProvider(_serverName, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.Database => new DatabaseDetailSource(_serverName, new System.Collections.Generic.HashSet<string>(_server.Databases), _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.Credential => new CredentialDetails(_serverName, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.SQLAgent_Job => new AgentJobObjectCollector(_serverName, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.SQLAgent_Job_Step => new AgentJobStepsSource(_serverName, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.SQLAgent_Jobs_Schedules => new AgentJobScheduleObjectCollector(_serverName, _omitStore, _commandRepository, _cancellationToken), 
				_ => throw new InvalidOperationException($"{type} is not implemented"), 
			};
		}

		/// <summary>
		/// dbname is passed through unchanged to each collector, with no null or empty check here.
		/// </summary>
		public ISnapshotObjectCollector CreateDatabaseObjectCollector(DetailsType type, string dbname)
		{
			// The reverse split: server kinds such as Login or Credential fall to the default arm
			// here and throw.
			return type switch
			{
				DetailsType.DB_User => new DatabaseUserDetails(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_Db_Role => new DbRoleCollector(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_App_Role => new AppRoleDetailSource(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_Schema => new SchemaSource(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_Table => new TableObjectCollector(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_View => new ViewDetails(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_Column => new ColumnObjectCollector(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_StoredProcedure => new StoredProcedureSource(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_ViewColumn => new ViewColumnObjectCollector(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_ViewIndex => new ViewIndexObjectCollector(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_ViewIndexColumn => new DbViewIndexColumnProvider(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_TableIndexes => new TableIndexObjectCollector(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_TableConstraints => new TableConstraintObjectCollector(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_TableKeys => new TableKeyObjectCollector(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_TableTriggers => new TableTriggerSource(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				DetailsType.DB_Functions => new FunctionDetailProvider(_serverName, dbname, _omitStore, _commandRepository, _cancellationToken), 
				_ => throw new InvalidOperationException($"{type} is not implemented"), 
			};
		}
	}
}

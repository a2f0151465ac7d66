/*
 * Runs stored procedures and text queries for session, item, object, computer, security-name and
 * ACL records through an ADO.NET provider chosen by name. Every method except BulkSave uses the
 * one connection and one command made in the constructor. Each call opens the connection if
 * needed, then overwrites the command's text, type and parameters. It executes the command and
 * reads its result from an output parameter or a filled DataTable. BulkSave instead opens its own
 * SqlConnection from the saved connection string. Where a method catches, it writes to the trace
 * logger and usually rethrows; a few log and return instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SCMLib.StateInTime.Library;
using SCMLib.StateInTime.Library.EllavanLogging;
using System.Data.SqlClient;
using System.Security.Principal;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    /// <summary>
    /// Keeps one connection and one reusable command for its whole lifetime, and the fields below
    /// hold the procedure names it calls. Because every method works on the same dbCommand, each
    /// must set CommandText and CommandType itself. Each must also leave Parameters empty when
    /// done, or a following call that adds without clearing sends stale parameters along with its
    /// own.
    /// </summary>
    public class DatabaseOperator : IDatabaseOperator
    {
        /// <summary>
        /// Resolved from the provider invariant name; every parameter and data adapter is created
        /// through it, so they match the connection's provider type.
        /// </summary>
        protected DbProviderFactory dbFactory;
        /// <summary>
        /// Receives error text from the catch blocks and is never null-checked, so a null logger
        /// passed to the constructor makes the first logged error throw a NullReferenceException.
        /// </summary>
        protected ITraceLogger trace;
        /// <summary>
        /// Single connection used by all methods except BulkSave. OpenConnection opens it on
        /// demand; CloseConnection closes it, and OpenConnection also closes it when it is Broken.
        /// </summary>
        protected DbConnection dbConnection;
        /// <summary>
        /// Shared command bound once to dbConnection; methods swap its text, type and parameters,
        /// so calls on one instance must not overlap.
        /// </summary>
        protected DbCommand dbCommand;
        /// <summary>
        /// Kept so BulkSave can build a separate SqlConnection with the same settings.
        /// </summary>
        protected string connectionString;

        protected readonly string spAddItem = "dbo.AddItem";
        #region

        protected readonly string spGetItem = "[dbo].[GetItem]";

        /// <summary>
        /// StoredProcedure name for removing objects by session id [dbo].[RemoveObject]
        /// </summary>
        protected readonly string spRemoveObject = "[dbo].[RemoveObject]";

        /// <summary>
        /// StoredProcedure name for deleting a session - [dbo].[DeleteSession]
        /// </summary>
        protected readonly string spDeleteSession = "[dbo].[DeleteSession]";
        /// <summary>
        /// StoredProcedure name for updating paths where organizationunit is one of parents - [dbo].[UpdateOrganizationUnitPaths]
        /// </summary>
        protected readonly string spUpdateOrganizationUnitPaths
            = "[dbo].[UpdateOrganizationUnitPaths]";
        /// <summary>
        /// StoredProcedure name for updating paths where organizationunit is one of members - [dbo].[UpdateMembersPaths]
        /// </summary>
        protected readonly string spUpdateMembersPaths
            = "[dbo].[UpdateMembersPaths]";
        /// <summary>
        /// StoredProcedure name for inserting property name - [dbo].[AddObjectPropertyReturnId]
        /// </summary>
        protected readonly string spAddObjectPropertyReturnId
            = "[dbo].[AddObjectPropertyReturnId]";
        /// <summary>
        /// StoredProcedure name for inserting object type name - [dbo].[AddObjectTypeReturnId]
        /// </summary>
        protected readonly string spAddObjectTypeReturnId
            = "[dbo].[AddObjectTypeReturnId]";

        #endregion

        /// <summary>
        /// Stored Procedure delete temp list members update table - [dbo].[DeleteMembersOfLists]
        /// </summary>
        protected readonly string spDeleteMembersOfLists = "[dbo].[DeleteMembersOfLists]";

        /// <summary>
        /// StoredProcedure name for inserting object type name if it`s not already in table- [dbo].[SafeAddObjectReturnId]
        /// </summary>
        protected readonly string spSafeAddObjectReturnId
            = "[dbo].[SafeAddObjectReturnId]";

        //For AD groups (multiple values)

        /// <summary>
        /// StoredProcedure name for deleting whole multi value property - [dbo].[RemoveMultiPropertyValues]
        /// </summary>
        protected readonly string spRemoveMultiPropertyValues
            = "[dbo].[RemoveMultiPropertyValues]";
        /// <summary>
        /// StoredProcedure name for adding property value to multi value property collection - [dbo].[AddMultiPropertyValue]
        /// </summary>
        protected readonly string spAddMultiPropertyValue
            = "[dbo].[AddMultiPropertyValue]";

        protected readonly string spGetObjectsMaxIds
            = "[dbo].[GetObjectsMaxIds]";

        protected readonly string spGetPropertyValuesMaxIds
            = "[dbo].[GetPropertyValuesMaxIds]";
        #region GPO stored procedures

        /// <summary>
        /// StoredProcedure name for inserting computername by sessionId - [dbo].[AddObjectComputerForSessionReturnId]
        /// </summary>
        protected readonly string spAddObjectComputerForSessionReturnId
            = "[dbo].[AddObjectComputerForSessionReturnId]";

        /// <summary>
        /// StoredProcedure name for init bulk operation [dbo].[InitBulkOperation]
        /// </summary>
        protected readonly string spInitBulkOperation = "[dbo].[InitBulkOperation]";

        /// <summary>
        /// StoredProcedure name for end bulk operation [dbo].[EndBulkOperation]
        /// </summary>
        protected readonly string spEndBulkOperation = "[dbo].[EndBulkOperation]";

        /// <summary>
        /// StoredProcedure for requesting object table records count - [dbo].[GetGPOObjectsMaxIds]
        /// </summary>
        protected readonly string spGetGPOObjectsMaxIds = "[dbo].[GetGPOObjectsMaxIds]";

        /// <summary>
        /// StoredProcedure for requesting object table records count - [dbo].[GetGPOFoldersMaxIds]
        /// </summary>
        protected readonly string spGetGPOFoldersMaxIds = "[dbo].[GetGPOFoldersMaxIds]";

        /// <summary>
        /// StoredProcedure for requesting object table records count - [dbo].[GetGPOPropertiesMaxIds]
        /// </summary>
        protected readonly string spGetGPOPropertiesMaxIds = "[dbo].[GetGPOPropertiesMaxIds]";

        /// <summary>
        /// StoredProcedure for deleting gpo object and its properties, folders - [dbo].[DeleteGPOObject]
        /// </summary>
        protected readonly string spDeleteGPOObject = "[dbo].[DeleteGPOObject]";
        #endregion

        #region Start Time part

        protected readonly string spDeleteSessionItem = "dbo.DeleteSessionItem";

        /// <summary>
        /// Run by DeleteSession with the managed object name and id, the session date text and the
        /// product code.
        /// </summary>
        protected readonly string spDeleteSessionByProductCode =
            "dbo.DeleteSessionByManagedObject";

        /// <summary>
        /// Run by AddSessionReturnId when the passed session's ZeroSession flag is false.
        /// </summary>
        protected readonly string spAddSessionReturnIdByProductCode =
            "dbo.AddSessionReturnIdByManagedObject";

        /// <summary>
        /// Run by GetAvailableSessions; its result set is read as one date per row.
        /// </summary>
        protected readonly string spGetAvailableSessionsByProductCode =
            "dbo.GetAvailableSessions";
        /// <summary>
        /// Run by UpdateSessionsNames with only the managed object name and id.
        /// </summary>
        protected readonly string spUpdateSessionsNames =
            "dbo.UpdateSessionsNames";
        #endregion
        #region Zero Session

        protected readonly string spGetZeroSessionIdByProductCode =
            "dbo.GetZeroSessionIdByItemId";
        protected readonly string spGetZeroSessionDateTimeByProductCode =
            "dbo.GetZeroSessionDateTimeByManagedObject";
        protected readonly string spGetZeroSessionFullDateTimeByProductCode
            = "dbo.GetZeroSessionFullDateTimeByManagedObject";
        /// <summary>
        /// Run by DeleteZeroSession, which passes no date.
        /// </summary>
        protected readonly string spDeleteZeroSessionByProductCode =
            "dbo.DeleteZeroSessionByManagedObject";
        /// <summary>
        /// Run by AddSessionReturnId when the passed session's ZeroSession flag is true.
        /// </summary>
        protected readonly string spAddZeroSessionReturnIdByProductCode =
            "dbo.AddZeroSessionReturnIdByManagedObject";
        #endregion
        //Security Names
        /// <summary>
        /// StoredProcedure name for inserting security name - [dbo].[AddSecurityNameReturnId]
        /// </summary>
        protected readonly string spAddSecurityNameReturnId
            = "[dbo].[AddSecurityNameReturnId]";
        protected readonly string spAddSecurityPropertyIfNotExists
            = "[dbo].[AddSecurityPropertyIfNotExists]";

        /// <summary>
        /// StoredProcedure for init effective permissions table bulk operation - [dbo].[InitEffectivePermissionsBulkOperation]
        /// </summary>
        protected readonly string spInitEffectivePermissionsBulkOperation = "[dbo].[InitEffectivePermissionsBulkOperation]";
        /// <summary>
        /// StoredProcedure for end effective permissions table bulk operation - [dbo].[EndEffectivePermissionsBulkOperation]
        /// </summary>
        protected readonly string spEndEffectivePermissionsBulkOperation = "[dbo].[EndEffectivePermissionsBulkOperation]";

        /// <summary>
        /// Run by SwitchConfObjects with a session id, an item id and a computer name.
        /// </summary>
        protected readonly string spSwitchConfObjects = "dbo.SwitchConfObjects";
        /// <summary>
        /// Run by DeleteHiddenConfObjects with a session id only.
        /// </summary>
        protected readonly string spDeleteHiddenConfObjects = "dbo.DeleteHiddenConfObjects";

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sProvider">Provider</param>
        /// <param name="sConnectionString">
        /// Database connection string</param>
        /// <param name="trace">Trace logger</param>
        public DatabaseOperator(string sProvider, string sConnectionString,
            ITraceLogger trace)
        {
            // GetFactory throws when the invariant name is not registered, so a bad provider
            // string fails here at construction rather than on the first query.
            this.dbFactory = DbProviderFactories.GetFactory(sProvider);
            this.dbConnection = this.dbFactory.CreateConnection();
            // The connection is only configured here and stays closed until the first
            // OpenConnection call.
            this.dbConnection.ConnectionString = sConnectionString;
            this.dbCommand = this.dbFactory.CreateCommand();
            // 1800 seconds, that is 30 minutes, becomes the wait for every command run through
            // this instance unless the other constructor overrides it.
            this.dbCommand.CommandTimeout = 1800;
            // Binding the connection once lets every method change only the text and parameters,
            // never the connection.
            this.dbCommand.Connection = this.dbConnection;

            this.trace = trace;
            // Stored separately because BulkSave opens its own SqlConnection instead of using
            // dbConnection.
            this.connectionString = sConnectionString;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sProvider">Provider</param>
        /// <param name="sConnectionString">
        /// Database connection string</param>
        /// <param name="operationTimeout">
        /// Timeout for long operations</param>
        /// <param name="trace">Trace logger</param>
        public DatabaseOperator(string sProvider, string sConnectionString,
            int operationTimeout,
            ITraceLogger trace)
            : this(sProvider, sConnectionString, trace)
        {
            // The chained constructor has already created dbCommand, so this setter reaches the
            // shared command. The new timeout then applies to every later call, including quick
            // lookups, but not to BulkSave, which takes its own timeout.
            this.CommandTimeout = operationTimeout;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Pattern UpdateSessionDateTime passes to DateTime.ToString; the resulting text is pasted
        /// between quotes into the UPDATE statement rather than sent as a parameter.
        /// </summary>
        private static readonly string sFullDateIntermediateFormat = "yyyy-MM-dd hh:mm:ss.fff";
        /// <summary>
        /// Reads or writes the shared command's timeout in seconds; with no command it reads 0 and
        /// ignores writes.
        /// </summary>
        private int CommandTimeout
        {
            get
            {
                if (dbCommand != null)
                {
                    return dbCommand.CommandTimeout;
                }

                return 0;
            }

            set
            {
                if (dbCommand != null)
                {
                    dbCommand.CommandTimeout = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Opens db connection.
        /// </summary>
        public void OpenConnection()
        {
            try
            {
                // A Broken connection cannot be reopened directly, so it is closed first and then
                // reaches the Open call below like any closed connection.
                if (this.dbConnection.State == ConnectionState.Broken)
                {
                    this.dbConnection.Close();
                }
                // An already open connection is left alone, so every method can call this before
                // each command without reconnecting.
                if (this.dbConnection.State != System.Data.ConnectionState.Open)
                {
                    this.dbConnection.Open();
                }
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(OpenConnection)} A connection was previously closed improperly, new connection cannot be opened. Error: {ex.Message}, Stack Trace: {ex.StackTrace}");
                // Rethrown after logging, so a caller never goes on to execute against a
                // connection that failed to open.
                throw;
            }
        }

        /// <summary>
        /// Closes the db connection.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                // Closing an already closed connection is skipped, and errors on close are only
                // logged, so cleanup code can call this without guarding it.
                if (this.dbConnection.State != ConnectionState.Closed)
                {
                    this.dbConnection.Close();
                }
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(CloseConnection)} {ex.Message}, Stack Trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Saves dataset to database.
        /// </summary>
        /// <param name="tables">Data tables to save</param>
        /// <param name="destinations">Save destinations</param>
        /// <param name="operationTimeoutInSeconds">Timeout for an operation</param>
        public void BulkSave(DataTable[] tables, string[] destinations, int operationTimeoutInSeconds)
        {
            // A fresh SqlConnection is built from the saved string rather than reusing
            // dbConnection, so bulk copy always goes through SQL Server's client. This leaves the
            // shared command untouched, and the using block disposes the connection even when the
            // write throws.
            using (SqlConnection connection = new SqlConnection(this.connectionString))
            {
                ((IOpenConnectionOperation)new TimeoutOpenSqlConnection(connection)).Open();
                // operationTimeoutInSeconds is handed only to the bulk copy manager; the
                // CommandTimeout of the shared command plays no part here.
                DatabaseToolsFactory.Instance.CreateBulkCopyManager(connection, operationTimeoutInSeconds).WriteToDatabase(tables, destinations);
                connection.Close();
            }
        }

        #region Session Methods
        /// <summary>
        /// Adds session.
        /// </summary>
        /// <param name="Session">Session</param>
        /// <param name="sManagedObject">Managed Object</param>
        /// <param name="productCode">Ellavan Auditor productCode</param>
        /// <param name="managedObjectId"></param>        
        /// <returns>Added session id</returns>
        public int AddSessionReturnId(
            IConfRepSession Session, string sManagedObject, int productCode, Guid managedObjectId)
        {
            try
			{
				// The open happens inside the try, so a failed open is traced once by
				// OpenConnection and again by this method's catch before being rethrown.
				OpenConnection();				

				// ZeroSession picks which of the two add procedures runs; both receive the same
				// four inputs and the @SessionID output.
				dbCommand.CommandText = Session.ZeroSession ? spAddZeroSessionReturnIdByProductCode : spAddSessionReturnIdByProductCode;
				dbCommand.CommandType = CommandType.StoredProcedure;
				dbCommand.Parameters?.Clear();
				DbParameter parameter = dbFactory.CreateParameter();
				parameter.ParameterName = "@ManagedObjectName";
				parameter.DbType = DbType.String;
				parameter.Direction = ParameterDirection.Input;
				parameter.Value = sManagedObject;
				dbCommand.Parameters.Add(parameter);
				parameter = dbFactory.CreateParameter();
				parameter.ParameterName = "@SessionDate";
				parameter.DbType = DbType.DateTime;
				parameter.Direction = ParameterDirection.Input;
				// The date goes in as its ToString text in the current culture while DbType says
				// DateTime, leaving the provider to convert the string back into a date.
				parameter.Value = Session.SessionDate.ToString();
				dbCommand.Parameters.Add(parameter);
				parameter = dbFactory.CreateParameter();
				parameter.ParameterName = "@ProductCode";
				parameter.DbType = DbType.Int32;
				parameter.Direction = ParameterDirection.Input;
				// The product code is likewise sent as a string under an Int32 DbType.
				parameter.Value = productCode.ToString();
				dbCommand.Parameters.Add(parameter);
				parameter = dbFactory.CreateParameter();
				parameter.ParameterName = "@ManagedObjectId";
				parameter.DbType = DbType.Guid;
				parameter.Direction = ParameterDirection.Input;
				parameter.Value = managedObjectId;
				dbCommand.Parameters.Add(parameter);
				parameter = dbFactory.CreateParameter();
				parameter.ParameterName = "@SessionID";
				parameter.DbType = DbType.Int32;
				// No value is set; the procedure fills it in, and it is read back after
				// ExecuteNonQuery.
				parameter.Direction = ParameterDirection.Output;

				dbCommand.Parameters.Add(parameter);
				dbCommand.ExecuteNonQuery();

				// A NULL output arrives as DBNull, whose ToString is an empty string. So DBNull
				// gives 0, while an output of 42 gives "42" and then 42.
				string key = dbCommand.Parameters["@SessionID"].Value.ToString(); 
				return string.IsNullOrEmpty(key) ? 0 : System.Convert.ToInt32(key);
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(AddSessionReturnId)} Error: {ex.ToString()}");
                throw;
            }
            finally
            {
                // Runs after success and failure alike, so this call's parameters, including the
                // output, never travel into the next call on the shared command.
                dbCommand.Parameters.Clear();
            }
        }

        /// <summary>
        /// Deletes session.
        /// </summary>
        /// <param name="Session">Session</param>
        /// <param name="bIfZeroSession">If flag is set then session`s a zero session.</param>
        /// <param name="sManagedObject">Managed Object</param>
        /// <param name="productCode">Ellavan Auditor productCode</param>
        public void DeleteSession(
            IConfRepSession Session, bool bIfZeroSession, string sManagedObject, int productCode, Guid containerId)
        {
            try
            {
                // Opening inside the try means an open failure is traced by OpenConnection and
                // then again by this method's catch.
                OpenConnection();

                {
					this.dbCommand.CommandText = this.spDeleteSessionByProductCode;
					this.dbCommand.CommandType = CommandType.StoredProcedure;
					this.dbCommand.Parameters.Clear();
					var parameter = this.dbFactory.CreateParameter();
					parameter.ParameterName = "@ManagedObjectName";
					parameter.DbType = DbType.String;
					parameter.Direction = ParameterDirection.Input;
					parameter.Value = sManagedObject;
					this.dbCommand.Parameters.Add(parameter);
                    parameter = this.dbFactory.CreateParameter();
					parameter.ParameterName = "@ManagedObjectId";
					parameter.DbType = DbType.Guid;
					parameter.Direction = ParameterDirection.Input;
					parameter.Value = containerId;
					this.dbCommand.Parameters.Add(parameter);
					parameter = this.dbFactory.CreateParameter();
                    parameter.ParameterName = "@SessionDate";
                    parameter.DbType = DbType.DateTime;
                    parameter.Direction = ParameterDirection.Input;
                    // FormatDateTime is plain ToString, so the date text here is formed exactly as
                    // AddSessionReturnId forms it for the same session.
                    parameter.Value = this.FormatDateTime(Session.SessionDate);
                    this.dbCommand.Parameters.Add(parameter);
                    parameter = this.dbFactory.CreateParameter();
                    parameter.ParameterName = "@ProductCode";
                    parameter.DbType = DbType.Int32;
                    parameter.Direction = ParameterDirection.Input;
                    // Sent as an int here, while AddSessionReturnId sends the same value as a
                    // string.
                    parameter.Value = productCode;
                    this.dbCommand.Parameters.Add(parameter);
                    this.dbCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(DeleteSession)} Error: {ex.ToString()}");
                throw;
            }
            finally
            {
                dbCommand.Parameters.Clear();
            }
        }

        /// <summary>
        /// Deletes session.
        /// </summary>
        /// <param name="sManagedObject">Managed Object</param>
        /// <param name="productCode">Ellavan Auditor productCode</param>
        public void DeleteZeroSession(
            string sManagedObject, int productCode, Guid containerId)
        {
            try
            {
                OpenConnection();
				
				// Unlike DeleteSession, no date is passed: the procedure gets only the managed
				// object name, id and product code.
				dbCommand.CommandText = spDeleteZeroSessionByProductCode;
				dbCommand.CommandType = CommandType.StoredProcedure;
				dbCommand.Parameters.Clear();
				DbParameter parameter = dbFactory.CreateParameter();
				parameter.ParameterName = "@ManagedObjectName";
				parameter.DbType = DbType.String;
				parameter.Direction = ParameterDirection.Input;
				parameter.Value = sManagedObject;
				dbCommand.Parameters.Add(parameter);
				parameter = dbFactory.CreateParameter();
				parameter.ParameterName = "@ManagedObjectId";
				parameter.DbType = DbType.Guid;
				parameter.Direction = ParameterDirection.Input;
				parameter.Value = containerId;
				dbCommand.Parameters.Add(parameter);
				parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ProductCode";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = productCode;
                dbCommand.Parameters.Add(parameter);
                dbCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(DeleteZeroSession)} Error: {ex.ToString()}");
                throw;
            }
            finally
            {
                dbCommand.Parameters.Clear();
            }
        }
        /// <summary>
        /// Returns list of available sessions.
        /// </summary>
        /// <param name="sManagedObject">Managed Object</param>
        /// <param name="productCode">Ellavan Auditor productCode</param>
        /// <returns>List of available sessions</returns>
        public List<IConfRepSession> GetAvailableSessions(
            string sManagedObject,  int productCode, Guid containerId)
        {
            // Called before the try, so a failed open propagates before any parameter is touched
            // and the finally below does not run.
            OpenConnection();

            // There is no catch here, so procedure errors reach the caller without being traced;
            // the finally still clears the parameters.
            try
            {
                dbCommand.CommandText = spGetAvailableSessionsByProductCode;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();
                DbParameter parameter = this.dbFactory.CreateParameter();
                parameter.ParameterName = "@ManagedObjectName";
                parameter.DbType = DbType.String;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = sManagedObject;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
				parameter.ParameterName = "@ManagedObjectId";
				parameter.DbType = DbType.Guid;
				parameter.Direction = ParameterDirection.Input;
				parameter.Value = containerId;
				dbCommand.Parameters.Add(parameter);
				parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ProductCode";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = productCode.ToString();
                dbCommand.Parameters.Add(parameter);
                // The adapter runs the shared command as its select command; Fill uses the
                // connection opened above and leaves it open.
                var da = dbFactory.CreateDataAdapter();
                da.SelectCommand = dbCommand;  
                DataTable dt = new DataTable();               
                da.Fill(dt);
                List<IConfRepSession> list = new List<IConfRepSession>();                
                // Only a single-column result is read; any other shape, or no rows, returns an
                // empty list rather than an error.
                if (dt.Columns.Count == 1)
                {
                    foreach (DataRow r in dt.Rows)
                    {
                        try
                        {
                            // Each value is parsed from its text in the current culture. A row
                            // that fails, including a NULL that turns into an empty string, is
                            // logged and skipped while the other rows are kept.
                            DateTime sessionDate = DateTime.Parse(r.ItemArray[0].ToString());
                            // Only SessionDate is set; every other member of the session object
                            // keeps its default.
                            ConfRepSession session = new ConfRepSession{SessionDate = sessionDate};
                            list.Add(session);
                        }
                        catch (Exception ex)
                        {
                            this.trace.TraceError($"{nameof(GetAvailableSessions)} {ex.Message}, StackTrace: {ex.StackTrace}");
                        }
                    }
                }
                return list;
            }
            finally
            {
                dbCommand.Parameters.Clear();
            }
        }

        /// <summary>
        /// Runs the session-names procedure for one managed object, given by both name and id;
        /// errors are traced and rethrown.
        /// </summary>
        public void UpdateSessionsNames(string sManagedObject, Guid containerId)
        {
            try
            {
                OpenConnection();

                dbCommand.CommandText = spUpdateSessionsNames;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();
                DbParameter parameter = this.dbFactory.CreateParameter();
				parameter.ParameterName = "@ManagedObjectName";
				parameter.DbType = DbType.String;
				parameter.Direction = ParameterDirection.Input;
				parameter.Value = sManagedObject;
				dbCommand.Parameters.Add(parameter);
				parameter = dbFactory.CreateParameter();
		        parameter.ParameterName = "@ManagedObjectId";
		        parameter.DbType = DbType.Guid;
		        parameter.Direction = ParameterDirection.Input;
		        parameter.Value = containerId;
		        dbCommand.Parameters.Add(parameter);
                dbCommand.ExecuteNonQuery();
            }
            catch(Exception ex)
            {
                this.trace.TraceError($"{nameof(UpdateSessionsNames)} Error: {ex.ToString()}");
                throw;
            }
            finally
            {
                dbCommand.Parameters.Clear();
            }
        }

        /// <summary>
        /// Retrieves the date of last zero session.
        /// </summary>
        /// <param name="sManagedObject">Managed object</param>
        /// <param name="productCode">Ellavan Auditor productCode</param>
        /// <returns>
        /// DateTime.MinValue if no zero session or date of zero session
        /// </returns>
        public DateTime GetZeroSessionDateTime(string sManagedObject, int productCode, Guid containerId)
        {
            // Called before the try, so an open failure escapes without the finally running and
            // without a second trace entry.
            OpenConnection();

            try
            {
                dbCommand.CommandText = spGetZeroSessionDateTimeByProductCode;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();
                DbParameter parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ManagedObjectName";
                parameter.DbType = DbType.String;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = sManagedObject;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
				parameter.ParameterName = "@ManagedObjectId";
				parameter.DbType = DbType.Guid;
				parameter.Direction = ParameterDirection.Input;
				parameter.Value = containerId;
				dbCommand.Parameters.Add(parameter);
				parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ProductCode";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = productCode;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@SessionDate";
                parameter.DbType = DbType.DateTime;
                // Output filled by the procedure; it is read back as text below.
                parameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(parameter);
                dbCommand.ExecuteNonQuery();

                // A DBNull output becomes an empty string and maps to DateTime.MinValue. Any other
                // value is turned to text and back by Convert.ToDateTime, both steps using the
                // current culture.
                string key = dbCommand.Parameters["@SessionDate"].Value.ToString();
                return 
                    string.IsNullOrEmpty(key) ? DateTime.MinValue : Convert.ToDateTime(key);
                
            }
            finally
            {
                dbCommand.Parameters.Clear();
            }
        }
        #endregion

        #region Item Methods

        /// <summary>
        /// Adds an item name to database and returns its id.
        /// </summary>
        /// <param name="original">Item name</param>
        /// <param name="friendly">Friendly name</param>
        /// <returns>Item id</returns>
        public int AddObjectPropertyReturnId(string original, string friendly)
        {
            try
            {
                OpenConnection();

                dbCommand.CommandText = spAddObjectPropertyReturnId;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();
                // Both the original and the friendly name are sent; the id comes back through
                // @ObjectPropertyID.
                DbParameter parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ObjectPropertyOriginalName";
                parameter.DbType = DbType.String;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = original;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ObjectPropertyFriendlyName";
                parameter.DbType = DbType.String;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = friendly;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ObjectPropertyID";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(parameter);
                dbCommand.ExecuteNonQuery();

                // A NULL output maps to 0, so a caller sees 0 both for a missing id and for a real
                // id of 0.
                string key = dbCommand.Parameters["@ObjectPropertyID"].Value.ToString();
                return 
                    string.IsNullOrEmpty(key) ? 0 : Convert.ToInt32(key);
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(AddObjectPropertyReturnId)} Error: {ex.ToString()}");
                throw;
            }
            finally
            {
                dbCommand.Parameters.Clear();
            }
        }
        /// <summary>
        /// Adds an object type name to database and returns its id.
        /// </summary>
        /// <param name="type">Item type name</param>
        /// <returns>Item type id</returns>
        public int AddObjectTypeReturnId(string type)
        {
            try
            {
                OpenConnection();

                // Sends only the type name; the id comes back through @ObjectTypeID.
                dbCommand.CommandText = spAddObjectTypeReturnId;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();
                DbParameter parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ObjectTypeName";
                parameter.DbType = DbType.String;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = type;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ObjectTypeID";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(parameter);
                dbCommand.ExecuteNonQuery();

                // Same mapping as the other id lookups: DBNull gives an empty string and then 0.
                string key = dbCommand.Parameters["@ObjectTypeID"].Value.ToString();
                return 
                    string.IsNullOrEmpty(key) ? 0 : Convert.ToInt32(key);
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(AddObjectTypeReturnId)} Error: {ex.ToString()}");
                throw;
            }
            finally
            {
                dbCommand.Parameters.Clear();
            }
        }        

        #endregion

        #region AD Objects

        /// <summary>
        /// A procedure to get max registered id of AD objects in for specific session
        /// </summary>
        /// <param name="sessionId">an identifier of the session</param>
        /// <returns>max registered id or 0 if nothing found</returns>
        public int GetObjectsMaxIds(int sessionId)
        {
            try
            {
                OpenConnection();

                dbCommand.CommandText = spGetObjectsMaxIds;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();
                DbParameter parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@SessionID";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = sessionId;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ObjectID";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(parameter);
                dbCommand.ExecuteNonQuery();

                // A NULL output, for example when the session has nothing recorded, maps to 0.
                string key = dbCommand.Parameters["@ObjectID"].Value.ToString();
                return
                    string.IsNullOrEmpty(key) ? 0 : Convert.ToInt32(key);
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(GetObjectsMaxIds)} Error: {ex.ToString()}");
                throw;
            }
            finally
            {
                dbCommand.Parameters.Clear();
            }
        }

        #endregion

        #region AD Object Property Value

        /// <summary>
        /// A procedure to get max registered id of AD object property values in for specific session
        /// </summary>
        /// <param name="sessionId">an identifier of the session</param>
        /// <returns>max registered id or 0 if nothing found</returns>
        public int GetPropertyValuesMaxIds(int sessionId)
        {
            try
            {
                OpenConnection();

                dbCommand.CommandText = spGetPropertyValuesMaxIds;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();
                DbParameter parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@SessionID";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = sessionId;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@PropertyValueID";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(parameter);
                dbCommand.ExecuteNonQuery();

                // A NULL output maps to 0, the same as in GetObjectsMaxIds.
                string key = dbCommand.Parameters["@PropertyValueID"].Value.ToString();
                return
                    string.IsNullOrEmpty(key) ? 0 : Convert.ToInt32(key);
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(GetPropertyValuesMaxIds)} Error: {ex.ToString()}");
                throw;
            }
            finally
            {
                dbCommand.Parameters.Clear();
            }
        }


        #endregion

        #region Computers
        /// <summary>
        /// Adds ellavan auditor  object by session id and computer to database and returns its id.
        /// </summary>
        /// <param name="computerName">Computer name.</param>
        /// <param name="sessionId">Session id.</param>
        /// <returns>EllavanAuditor object id or 0 if failed</returns>
        public int AddObjectComputerReturnId(string computerName, int sessionId)
        {
            try
            {
                OpenConnection();

                // Sends the computer name together with the session id; the new id returns through
                // @ObjectComputerID.
                dbCommand.CommandText = spAddObjectComputerForSessionReturnId;
                dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();
                DbParameter parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ObjectComputerName";
                parameter.DbType = DbType.String;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = computerName;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@SessionID";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = sessionId;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ObjectComputerID";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Output;

                dbCommand.Parameters.Add(parameter);
                dbCommand.ExecuteNonQuery();

                // Stays 0 unless the output parameter carries a value.
                int retId = 0;

                string key = dbCommand.Parameters["@ObjectComputerID"].Value.ToString();
                if (!string.IsNullOrEmpty(key))
                {
                    retId = System.Convert.ToInt32(key);
                }
                return retId;
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(AddObjectComputerReturnId)} Error: {ex.ToString()}");
                throw;
            }
            finally
            {
                dbCommand.Parameters.Clear();
            }
        }

        #endregion

        #region BulkOperation GPO

        /// <summary>
        /// Init bulk write operation
        /// </summary>
        public void InitBulkOperation()
        {
            try
            {
                // The procedure name is run as a text batch. SQL Server executes a bare procedure
                // name that opens a batch, so no EXEC keyword is needed.
                string query = spInitBulkOperation;
                ExecuteDatabaseOperation(query);
            }
            catch (Exception ex)
            {
                // Logged but not rethrown, so the caller carries on even when the procedure
                // failed.
                this.trace.TraceError($"{nameof(InitBulkOperation)} Error: {ex.ToString()}");
            }
        }

        /// <summary>
        /// end bulk write operation
        /// </summary>
        public void EndBulkOperation()
        {
            try
            {
                string query = spEndBulkOperation;
                // Runs as a text batch the same way as InitBulkOperation.
                ExecuteDatabaseOperation(query);
            }
            catch (Exception ex)
            {
                // Also swallowed after logging, so an ending failure is visible only in the trace.
                this.trace.TraceError($"{nameof(EndBulkOperation)} Error: {ex.ToString()}");
            }
        }

        #endregion

        /// <summary>
        /// Returns the item id of the zero session.
        /// </summary>
        /// <param name="managedObject">Managed object</param>
        /// <param name="productCode">Product code</param>
        /// <param name="containerId">Managed object id</param>
        /// <returns>Item id or 0 if not found</returns>
        public int GetZeroSessionId(string managedObject, int productCode, Guid containerId)
        {
            // This method has no try block: any exception goes straight to the caller without
            // tracing, and the Clear near the end runs only on success.
            OpenConnection();

            dbCommand.CommandText = spGetZeroSessionIdByProductCode;
            dbCommand.CommandType = CommandType.StoredProcedure;
            dbCommand.Parameters.Clear();
            DbParameter parameter = dbFactory.CreateParameter();
			parameter.ParameterName = "@ManagedObjectName";
			parameter.DbType = DbType.String;
			parameter.Direction = ParameterDirection.Input;
			parameter.Value = managedObject;
			dbCommand.Parameters.Add(parameter);
            parameter = dbFactory.CreateParameter();
			parameter.ParameterName = "@ManagedObjectId";
			parameter.DbType = DbType.Guid;
			parameter.Direction = ParameterDirection.Input;
			parameter.Value = containerId;
			dbCommand.Parameters.Add(parameter);
			parameter = dbFactory.CreateParameter();
            parameter.ParameterName = "@ProductCode";
            parameter.DbType = DbType.Int32;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = productCode;
            dbCommand.Parameters.Add(parameter);
            parameter = dbFactory.CreateParameter();
            parameter.ParameterName = "@ItemID";
            parameter.DbType = DbType.Int32;
            parameter.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(parameter);
            dbCommand.ExecuteNonQuery();
            int itemId = 0;
            // A NULL output gives an empty string, so itemId stays 0.
            string key = dbCommand.Parameters["@ItemID"].Value.ToString();
            if (!string.IsNullOrEmpty(key))
            {
                itemId = System.Convert.ToInt32(key);
            }
            dbCommand.Parameters.Clear();

            return itemId;
        }

        /// <summary>
        /// Registers an item name for a session through spAddItem and returns the new id. It
        /// returns -1 when the output is NULL, where the other id methods here return 0.
        /// </summary>
        public int AddItem(string name, int session)
        {
            // Stays -1 unless the output parameter has a value.
            int result = -1;
            try
            {
                this.OpenConnection();
                dbCommand.CommandText = this.spAddItem;
                dbCommand.CommandType = CommandType.StoredProcedure;
                // Parameters are added without clearing first, so this relies on the previous
                // method having left the shared collection empty.
                DbParameter parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ItemName";
                parameter.DbType = DbType.String;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = name;
                this.dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@SessionID";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = session;
                this.dbCommand.Parameters.Add(parameter);

                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ItemID";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(parameter);
                dbCommand.ExecuteNonQuery();
                string key = dbCommand.Parameters["@ItemID"].Value.ToString();
                if (!string.IsNullOrEmpty(key))
                {
                    result = System.Convert.ToInt32(key);
                }
                // Cleared only on the success path; after an exception the three parameters stay
                // on the command until a later method clears them.
                dbCommand.Parameters.Clear();
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(AddItem)} {ex}");
                throw;
            }
            return result;
        }

        /// <summary>
        /// Reads the ItemID and ItemName rows of one session into a map from id to name, using a
        /// text query built by GetItemQuery.
        /// </summary>
        public Dictionary<int, string> GetSessionItems(int sessionId)
        {
            try
            {
                this.OpenConnection();

                // CommandType must be reset to Text because the previous call on the shared
                // command may have left it set to StoredProcedure.
                dbCommand.CommandText = GetItemQuery(sessionId);
                dbCommand.CommandType = CommandType.Text;              

                var da = dbFactory.CreateDataAdapter();
                da.SelectCommand = dbCommand;
                DataTable dt = new DataTable();

                da.Fill(dt);
                Dictionary<int, string> list = new Dictionary<int, string>();

                foreach (DataRow r in dt.Rows)
                {
                    try
                    {
                        // Column 0 becomes the key and column 1 the name. A duplicate id makes
                        // Dictionary.Add throw, so that row is logged and skipped and the first
                        // name seen is kept.
                        list.Add(int.Parse(r.ItemArray[0].ToString()), r.ItemArray[1].ToString());
                    }
                    catch (Exception ex)
                    {
                        this.trace.TraceError($"{nameof(GetSessionItems)} {ex.Message}, StackTrace {ex.StackTrace}");
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                // Only connection or Fill failures land here and are rethrown; per-row failures
                // are handled inside the loop.
                this.trace.TraceError($"{nameof(GetSessionItems)} {ex}");
                throw;
            }    
        }

        /// <summary>
        /// Deletes the Item row whose ItemID equals the argument through a text DELETE; an id with
        /// no matching row deletes nothing, and errors are traced and rethrown.
        /// </summary>
        public void DeleteItemName(int itemNameId)
        {
            try
            {
                string query = DeleteItemNameQuery(itemNameId);
                ExecuteDatabaseOperation(query);
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(DeleteItemName)} {ex}");
                throw;
            }
        }

        /// <summary>
        /// Shared runner for text and bare-procedure batches. It opens the connection, executes
        /// without reading a result, and has no catch, so exceptions go to the caller; it also
        /// never touches the parameter collection.
        /// </summary>
        private void ExecuteDatabaseOperation(string query)
        {
            OpenConnection();
            dbCommand.CommandText = query;
            dbCommand.CommandType = CommandType.Text;
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Drops the table only when OBJECT_ID finds it as a user table in tempdb, so calling this
        /// for a table that does not exist does nothing; errors are traced and swallowed.
        /// </summary>
        public void DropTempTable(string tableName)
        {
            try
            {
                // The name fills both placeholders: for "#acl" the batch is IF
                // OBJECT_ID('tempdb..#acl', 'U') IS NOT NULL DROP TABLE #acl.
                this.ExecuteDatabaseOperation(string.Format("IF OBJECT_ID('tempdb..{0}', 'U') IS NOT NULL DROP TABLE {0}", tableName));
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(DropTempTable)} {ex.ToString()}");
            }
        }

        /// <summary>
        /// Creates tableName through SELECT ... INTO, which fails when the table already exists, so
        /// running DropTempTable first lets this be repeated; a failure is only traced.
        /// </summary>
        public void CreateTableBaseACL(string tableName)
        {
            try
            {
                // A local # table made this way belongs to the session of dbConnection, so later
                // reads of it must go through that same connection while it stays open.
                ExecuteDatabaseOperation(CreateTableBaseACLQuery(tableName));
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(CreateTableBaseACL)} {ex.ToString()}");
            }
        }

        /// <summary>
        ///  Security Names Methods
        /// Add or Update securety name
        /// </summary>
        public int AddSecurityNameReturnId(SecurityIdentifier sid, string name, int type)
        {
            try
            {
                OpenConnection();

                dbCommand.CommandText = spAddSecurityNameReturnId;
                dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
                // Parameters are added without clearing first, relying on the shared collection
                // being empty when this starts.
                DbParameter parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@SecurityName";
                parameter.DbType = DbType.String;
                parameter.Direction = ParameterDirection.Input;
                // A null name is sent as an empty string.
                parameter.Value = string.IsNullOrEmpty(name) ? string.Empty : name;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@SecurityIdentifierValue";
                parameter.DbType = DbType.String;
                parameter.Direction = ParameterDirection.Input;
                // Value is the SID's string form beginning with S-1-; a null sid throws here, and
                // the exception is traced and rethrown.
                parameter.Value = sid.Value;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@SecurityNameTypeCode";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = type;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@SecurityNameID";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(parameter);
                dbCommand.ExecuteNonQuery();

                // Stays 0 when the procedure leaves @SecurityNameID NULL.
                int id = 0;
                string key = dbCommand.Parameters["@SecurityNameID"].Value.ToString();
                if (!string.IsNullOrEmpty(key))
                {
                    id = System.Convert.ToInt32(key);
                }
                // Cleared only on success; after an exception the parameters remain on the shared
                // command.
                dbCommand.Parameters.Clear();

                return id;
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(AddSecurityNameReturnId)} Error: {ex.ToString()}");
                throw;
            }
        }

        /// <summary>
        /// Calls SwitchConfObjects stored procedure.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="itemId"></param>
        /// <param name="computerName"></param>
        public void SwitchConfObjects(int sessionId, int itemId, string computerName)
        {
            try
            {
                OpenConnection();

                dbCommand.CommandText = spSwitchConfObjects;
                dbCommand.CommandType = CommandType.StoredProcedure;
                // No Clear before adding, so the shared collection must already be empty.
                DbParameter parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@SessionID";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = sessionId;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ItemID";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = itemId;
                dbCommand.Parameters.Add(parameter);
                parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@ObjectComputerName";
                parameter.DbType = DbType.String;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = computerName;
                dbCommand.Parameters.Add(parameter);

                dbCommand.ExecuteNonQuery();
                // Cleared only when the procedure succeeds.
                dbCommand.Parameters.Clear();
            }
            catch (Exception e)
            {
                // The log entry names the class and the procedure rather than the method.
                this.trace.TraceError($"{nameof(DatabaseOperator)}-> {spSwitchConfObjects}: {e}");
                throw;
            }
        }

        /// <summary>
        /// Calls DeleteHiddenConfObjects stored procedure.
        /// </summary>
        /// <param name="sessionId"></param>
        public void DeleteHiddenConfObjects(int sessionId)
        {
            try
            {
                OpenConnection();

                dbCommand.CommandText = spDeleteHiddenConfObjects;
                dbCommand.CommandType = CommandType.StoredProcedure;
                // Cleared before and again in the finally, so this works whatever the previous
                // call left behind.
                dbCommand.Parameters.Clear();
                DbParameter parameter = dbFactory.CreateParameter();
                parameter.ParameterName = "@SessionID";
                parameter.DbType = DbType.Int32;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = sessionId;
                dbCommand.Parameters.Add(parameter);

                dbCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                this.trace.TraceError($"{nameof(DatabaseOperator)}-> {spDeleteHiddenConfObjects}: {e}");
                throw;
            }
            finally
            {
                dbCommand.Parameters.Clear();
            }
        }

        /// <summary>
        /// Writes one timestamp into both SessionStartDate and SessionDate for the row picked out
        /// by UpdateSessionDateTimeQuery; errors are traced and rethrown.
        /// </summary>
        public void UpdateSessionDateTime(int sessionId, DateTime sessionDateTime)
        {
            try
            {
                // Both values are turned into strings here and concatenated into the SQL text by
                // UpdateSessionDateTimeQuery instead of being sent as parameters.
                string query = UpdateSessionDateTimeQuery(sessionId.ToString(), sessionDateTime.ToString(sFullDateIntermediateFormat));
                ExecuteDatabaseOperation(query);
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(DatabaseOperator)}.{nameof(this.UpdateSessionDateTime)} {ex}");
                throw;
            }
        }

        /// <summary>
        /// Returns the DBVersion of the most recently changed version row, or -1. It has no try
        /// block, so failures reach the caller untraced.
        /// </summary>
        public int GetDbVersion()
        {
            OpenConnection();
            dbCommand.CommandText = GetDbVersionQuery();
            dbCommand.CommandType = CommandType.Text;

            var da = dbFactory.CreateDataAdapter();
            da.SelectCommand = dbCommand;
            DataTable dt = new DataTable();

            da.Fill(dt);
            var version = -1;

            // Only a boxed int counts. No rows, a DBNull, or another numeric type such as a bigint
            // column, which arrives as long, all leave the result at -1.
            if (dt.Rows.Count > 0 && dt.Rows[0].ItemArray.Length > 0 && dt.Rows[0].ItemArray[0] is int)
            {
                version = (int)dt.Rows[0].ItemArray[0];
            }
            // Nothing was added to Parameters here; the Clear only leaves the shared command empty
            // for the next call.
            dbCommand.Parameters.Clear();
            return version;
        }

        public void OptimizeDatabase()
        {
            try
            {
                // The query is a text batch run with the shared command's timeout, 1800 seconds
                // unless overridden.
                string query = OptimizeDatabaseQuery();
                ExecuteDatabaseOperation(query);
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(DatabaseOperator)}.{nameof(this.OptimizeDatabase)} {ex}");
                throw;
            }
        }

        /// <summary>
        /// Fills a DataTable from the query built around tableName. It does not call
        /// OpenConnection, and on any error it traces and returns null instead of throwing.
        /// </summary>
        public DataTable ReadConfSecurityTempBaseACL(string tableName, string sessionID)
        {
            DataTable dt;
            try
            {
                var da = dbFactory.CreateDataAdapter();
                dbCommand.CommandType = CommandType.Text;
                dbCommand.CommandText = ReadConfSecurityTempBaseACLQuery(tableName, sessionID);
                da.SelectCommand = dbCommand;
                dt = new DataTable();
                // DbDataAdapter.Fill opens a closed connection only for its own call and closes it
                // afterwards, but leaves an open one open. A local # table therefore needs the
                // connection still open from when the table was created.
                da.Fill(dt);
                return dt;
            }
            catch (Exception ex)
            {
                this.trace.TraceError($"{nameof(ReadConfSecurityTempBaseACL)} {ex.ToString()}");
                dt = null;
            }
            return dt;
        }

        
        #region Database Queries
        private string GetDbVersionQuery()
        {
            // TOP 1 with ORDER BY DTChanged DESC picks the newest row; the table name comes from
            // SearchConstants.
            return "SELECT TOP 1 DBVersion FROM " + SearchConstants.CONF_DB_VERSION_TABLE_NAME + " ORDER BY DTChanged DESC";
        }

        private string GetItemQuery(int sessionId)
        {
            // NOLOCK reads without shared locks, so rows from uncommitted transactions can appear.
            // GetSessionItems relies on the column order ItemID, then ItemName.
            return string.Format(
                @"SELECT it.ItemID, it.ItemName 
FROM [dbo].[Item] it WITH (NOLOCK)
WHERE SessionID = {0} ", sessionId);
        }

        private string DeleteItemNameQuery(int itemName)
        {
            // Matches ItemID against the integer argument, which is formatted straight into the
            // text.
            return string.Format(@"DELETE FROM [dbo].[Item] 
                WHERE ItemID = {0}",
                itemName);
        }

        /// <summary>
        /// Builds a query over the table named by tableName, placed at {0}. Each of its rows is
        /// joined to CachedSecurityNames, ConfRepPropertyValue and the permission lookup tables,
        /// giving one row per distinct object, permission text, item, computer, security name,
        /// session and account flag.
        /// </summary>
        private string ReadConfSecurityTempBaseACLQuery(string tableName, string sessionID)
        {
            // PermissionsStr gets a '-' when Access is 0, then ACETypeStr and ', ', and the outer
            // LEFT strips that separator. T-SQL LEN ignores trailing spaces, so LEN(', ') is 1 and
            // LEN('AB, ') is 3, leaving LEFT('AB, ', 2) = 'AB'. A missing LEFT JOIN match makes
            // the string NULL under default concat settings. IsGroupAccount is 0 when the SID text
            // contains S-1-5-21- and 1 otherwise. The inner joins drop rows lacking a cached name
            // or a matching property value.
            return string.Format(
@"SELECT	DISTINCT
        	CPD.ObjectID
		,	LEFT(CPD.PermissionsStr, LEN(CPD.PermissionsStr)-LEN(', '))			PermissionsStr
		,	CPD.ItemID 
		,	CPD.ObjectComputerID 
		,	CPD.SecurityNameID
		,	CPD.BackupACL
		,	CPD.ManagedObject
		,	CPD.SessionID
		,	CPD.IsGroupAccount 
 FROM
		(
SELECT	TOUF.ObjectID
		,	TOUF.SecurityNameID
		,	CMPA.PermissionsStr + CASE WHEN [Access] = 0 THEN '-' ELSE '' END + AT.ACETypeStr + ', ' PermissionsStr
		,	TOUF.ItemID  ItemID
		,	TOUF.ObjectComputerID ObjectComputerID
		,	TOUF.BackupACL BackupACL
		,	TOUF.ManagedObject ManagedObject
		,	TOUF.SessionID SessionID
		,	(CASE WHEN CONVERT(NVARCHAR(MAX),SecurityIdentifierValue) like ('%S-1-5-21-%') THEN 0 ELSE 1 END) IsGroupAccount
		
			----BEGIN----ConfGPORepSecurityByEP_TEMP
	FROM	(	SELECT	x.ObjectID
						,	x.SecurityNameID
						,	x.Permissions1
						,	x.Permissions2
						,	x.Permissions3
						,	x.Permissions4
						,	x.Access
						,	x.ManagedObject ManagedObject
						,	x.BackupACL BackupACL
						,	x.ObjectComputerID
						,	x.ItemID ItemID
						,	x.SessionID SessionID
				,	NULL AuditActionType
				,   2  AdditionalType

		FROM
			{0} x
		)																	TOUF
		----END----ConfGPORepSecurityByEP_TEMP

	INNER JOIN	[dbo].[CachedSecurityNames]										USN	WITH(NOLOCK)
			ON	TOUF.SecurityNameID = USN.SecurityNameID
	INNER JOIN	[dbo].[ConfRepPropertyValue]										REPV	WITH(NOLOCK) 
			ON	
				(
						TOUF.ObjectID = REPV.ObjectID 
				AND		REPV.ItemID = TOUF.ItemID
				AND  TOUF.ObjectComputerID=REPV.ObjectComputerID 
				AND  TOUF.SessionID = REPV.SessionID
				)
	LEFT OUTER JOIN [dbo].[AT_EFFPERMISSIONS]									CMPA	WITH(NOLOCK) 
			ON	TOUF.Permissions1 = CMPA.Permissions1	AND	TOUF.Permissions2 = CMPA.Permissions2
			AND TOUF.Permissions3 = CMPA.Permissions3	AND TOUF.Permissions4 = CMPA.Permissions4
	LEFT OUTER JOIN [dbo].[ACTypes]												AT	WITH(NOLOCK) ON AT.[ACEType] = CMPA.ACEType 

 WHERE AuditActionType IS NULL 
			)																CPD
			GROUP BY CPD.ObjectID , LEFT(CPD.PermissionsStr, LEN(CPD.PermissionsStr)-LEN(', '))
		,	CPD.ItemID 
		,	CPD.ObjectComputerID 
		,	CPD.SecurityNameID
		,	CPD.BackupACL
		,	CPD.ManagedObject
		,	CPD.SessionID
		,	CPD.IsGroupAccount 
		", tableName, sessionID);
        }

        private string CreateTableBaseACLQuery(string tableName)
        {
            // Creates tableName with SELECT DISTINCT ... INTO, with the permission, Access and
            // BackupACL columns fixed at 0 and AuditActionType and AdditionalType NULL. It yields
            // one row per object, computer, item and session having a BaseObject row matched on
            // all four keys in ConfRepPropertyValue. Session supplies ItemID and SessionID, Item
            // supplies ManagedObject, and there is no WHERE clause, so every session is copied.
            return string.Format(
@"SELECT  DISTINCT	0					RecordID
           ,        ob.ObjectID
			,		0					Permissions1
            ,       0					Permissions2
            ,       0					Permissions3
            ,       0					Permissions4
            ,       0					[Access]
			,       NULL				AuditActionType
			,		NULL				AdditionalType
			,       its.ManagedObject
			,		0					BackupACL
			,       usr.ObjectComputerID
			,       usr.ItemID
			,       usr.SessionID	INTO   {0}
FROM	[dbo].[BaseObject]	ob WITH(NOLOCK)
INNER	JOIN [ConfRepPropertyValue]	pv WITH(NOLOCK) ON Ob.SessionID = PV.SessionID AND Ob.ObjectComputerID = PV.ObjectComputerID AND Ob.ObjectID = PV.ObjectID AND Ob.ItemID = PV.ItemID
INNER	JOIN [dbo].[Session]		usr WITH(NOLOCK) ON pv.SessionID = usr.SessionID
INNER	JOIN [dbo].[Item]			its WITH(NOLOCK) ON usr.ItemID	= its.ItemID
 ",
                tableName);
        }

        private string UpdateSessionDateTimeQuery(string sessionId, string sessionDateTime)
        {
            // The WHERE keeps only a row whose SessionID equals its own ItemStateFirst and whose
            // ItemStateFirst equals sessionId. For sessionId 7, a row with SessionID 7 and
            // ItemStateFirst 7 is updated, while a row with SessionID 9 and ItemStateFirst 7 is
            // not.
            return 
@"UPDATE [Session] 
SET	SessionStartDate = '" + sessionDateTime + @"',
	SessionDate = '" + sessionDateTime + @"'
WHERE [dbo].[Session].[SessionID] = [dbo].[Session].[ItemStateFirst]
AND	[dbo].[Session].[ItemStateFirst] = " + sessionId;
        }

        private string OptimizeDatabaseQuery()
        {
            // A one-statement batch that runs the procedure sp_Optimize.
            return "EXEC sp_Optimize";
        }

        private string FormatDateTime(DateTime dateTime)
        {
            // Plain ToString in the current culture; DeleteSession uses it so its date text is
            // formed exactly like the one AddSessionReturnId sends.
            return dateTime.ToString();
        }

        #endregion
    }
}

/*
 * Stores and reads configuration-report data in a SQL database. This covers sessions, objects,
 * property values, security names and computer names, and almost every call is a named stored
 * procedure. One provider connection and one reusable command are shared by every method. A
 * typical call opens the connection if needed, points the command at a procedure or a text query,
 * adds typed parameters, executes, reads any output parameter, and clears the parameter
 * collection. Because each call changes the same command, calls on one instance must not overlap,
 * and each call depends on the previous one leaving the collection empty. DataTable readers use a
 * data adapter, BulkSave uses its own SqlConnection, and a few helpers build raw SQL text for
 * scratch tables named by the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;
using sessioninterfaces.SRSConfigurationReporting.TemeoutManagement;

namespace sessioninterfaces.SRSConfigurationReporting
{
    /// <summary>
    /// The instance owns both the connection and the command for its whole lifetime. A connection
    /// opened by one call stays open across later calls until CloseConnection runs, so closing it
    /// is left to the caller. The DataTable readers near the end do not call OpenConnection and
    /// leave opening and closing to the data adapter.
    /// </summary>
    public class DatabaseOperator
    {
        /// <summary>
        /// Factory resolved from the provider invariant name. The connection, the command, every
        /// DbParameter and every data adapter are created from it, so parameter objects always
        /// match the connection's provider.
        /// </summary>
        DbProviderFactory provider;
        /// <summary>
        /// Single connection used by every stored-procedure and text call. OpenConnection reopens
        /// it on demand, so a Closed or Broken state left by an earlier call is recovered at the
        /// start of the next one.
        /// </summary>
        DbConnection connection;
        /// <summary>
        /// Single command reused by every method. Its CommandText, CommandType, CommandTimeout and
        /// parameter collection carry over from one call to the next. Each method must therefore
        /// leave the collection empty, or clear it before adding its own parameters, or a procedure
        /// receives parameters meant for another.
        /// </summary>
        DbCommand command;
        /// <summary>
        /// Raw connection string kept on its own because BulkSave builds a separate SqlConnection
        /// from it instead of using the shared provider connection and command.
        /// </summary>
        string connectionString;
        /// <summary>
        /// Chains to the two-argument constructor first, which creates the connection and command
        /// and sets the 1800-second default, then replaces that timeout. For example, passing 60
        /// leaves CommandTimeout at 60 seconds for every later call on the shared command.
        /// </summary>
        public DatabaseOperator(string sProvider, string sConnectionString, int operationTimeout) : this(sProvider, sConnectionString)
        {
            OperationTimeout = operationTimeout;
        }

        System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.InvariantCulture;
        System.Globalization.DateTimeFormatInfo dateTimeFormatInfo = System.Globalization.DateTimeFormatInfo.CurrentInfo;

        /// <summary>
        /// Procedure names for the older session, object and property calls. These identify a
        /// session by managed-object text plus session date rather than by numeric id. Each name is
        /// assigned to CommandText together with CommandType.StoredProcedure.
        /// </summary>
        readonly string spGetZeroSessionDateTime =
            "adt_snc_GetZeroSessionDateTime_SP";
        readonly string spAddUpdateProperty =
            "adt_snc_AddUpdateProperty_SP";
        readonly string spAddProperty =
            "adt_snc_AddProperty_SP";
        readonly string spAddObject =
            "adt_snc_AddObjects_SP";
        /// <summary>
        /// This procedure name is not written inline. It is whatever ResourceLoader.ResolveString
        /// returns for the numeric key when the instance is constructed. The other fields
        /// initialised the same way behave alike, and AddObjectReturnGuid is the method that runs
        /// this one.
        /// </summary>
        readonly string spAddObjectReturnGuid =
            ResourceLoader.ResolveString(520457228);
        readonly string spAddZeroSession =
            "adt_snc_AddZeroSessions_SP";
        readonly string spAddSession =
            "adt_snc_AddSessions_SP";
        readonly string spDeleteZeroSession =
            "adt_snc_DeleteZeroSessions_SP";
        readonly string spDeleteObject =
            "adt_snc_DeleteObject_SP";
        /// <summary>
        /// Resolved through ResourceLoader like spAddObjectReturnGuid. The three-argument
        /// DeleteSession runs it.
        /// </summary>
        readonly string spDeleteSession =
            ResourceLoader.ResolveString(520457700);
        readonly string spUpdateOrganizationUnit =
            "adt_snc_UpdateOrganizationUnitPaths_SP";
        /// <summary>
        /// Run by the two-argument GetAvailableSessions, which expects its result to have exactly
        /// one column holding a session date per row.
        /// </summary>
        readonly string spAvailableSessions =
            "adt_snc_SessionsFromZeroSessions_SP";
        readonly string spUpdateMembersPaths =
            "adt_snc_UpdateMembersPaths_SP";
        /// <summary>
        /// Resolved through ResourceLoader. AddSessionReturnId picks this name or
        /// spAddSessionReturnId depending on its bIfZeroSession flag.
        /// </summary>
        readonly string spAddZeroSessionReturnId =
            ResourceLoader.ResolveString(520457532);
        readonly string spAddSessionReturnId =
            ResourceLoader.ResolveString(520457500);

        // SP Naming convention: CamelCase, no _
        protected readonly string spAddObjectPropertyReturnId =
            "AddObjectPropertyReturnId";
        protected readonly string spAddObjectTypeReturnId =
            "AddObjectTypeReturnId";
        protected readonly string spGetZeroSessionId = "GetZeroSessionId";
        protected readonly string spDeleteMembersOfLists = "DeleteMembersOfLists";
        protected readonly string spSafeAddObjectReturnId =
            "SafeAddObjectReturnId";
        protected readonly string spAddUpdateSinglePropertyValue =
            "AddUpdateSinglePropertyValue";
        protected readonly string spRemoveMultiPropertyValues =
            "RemoveMultiPropertyValues";
        protected readonly string spAddMultiPropertyValue =
            "AddMultiPropertyValue";
        // new SPs
        protected readonly string spGetObjectsMaxIds = "GetObjectsMaxIDs";
        protected readonly string spGetPropertyValuesMaxIds =
            "GetPropertyValuesMaxIDs";
        //GPO data collection optimization
        protected readonly string spSetSessionFullDateTime = "SetSessionFullDateTime";
        protected readonly string spGetZeroSessionFullDateTime = "GetZeroSessionFullDateTime";
        protected readonly string spGetZeroSessionIdByProductCode = "GetZeroSessionIdByProductCode";
        protected readonly string spDeleteSessionByProductCode = "DeleteSessionByProductCode";
        protected readonly string spGetZeroSessionDateTimeByProductCode = "GetZeroSessionDateTimeByProductCode";
        protected readonly string spGetZeroSessionFullDateTimeByProductCode = "GetZeroSessionFullDateTimeByProductCode";
        protected readonly string spDeleteZeroSessionByProductCode = "DeleteZeroSessionByProductCode";
        protected readonly string spAddZeroSessionReturnIdByProductCode = "AddZeroSessionReturnIdByProductCode";
        protected readonly string spAddSessionReturnIdByProductCode = "AddSessionReturnIdByProductCode";
        private readonly string spAvailableSessionsByProductCode = "GetSessionDateListByProductCode";

        protected readonly string spGetGPOObjectsMaxIds = "GetGPOObjectsMaxIDs";
        protected readonly string spGetGPOFoldersMaxIds = "GetGPOFoldersMaxIDs";
        protected readonly string spGetGPOPropertiesMaxIds = "GetGPOPropertiesMaxIDs";
        protected readonly string spDeleteGPOObjectByGuidAndSessionId = "DeleteGPOObjectByGuidAndSessionId";

        /// <summary>
        /// Run by AddSecurityNameReturnId, which replaces a null or empty name with string.Empty
        /// before sending it.
        /// </summary>
        protected readonly string spAddSecurityNameReturnId = "AddSecurityNameReturnId";

        //Table operation
        protected readonly string spInitBulkOperation = "BulkInit";
        /// <summary>
        /// BulkInit and BulkEnd run without parameters of their own through InitBulkOperation and
        /// EndBulkOperation. They use the shared connection, not the separate SqlConnection that
        /// BulkSave opens.
        /// </summary>
        protected readonly string spEndBulkOperation = "BulkEnd";

        //Computer table
        protected readonly string spAddObjectComputerReturnId = "AddObjectComputerReturnId";

        /// <summary>
        /// Creates the connection and command from the factory and binds them together, but opens
        /// nothing. An unreachable server therefore only shows up when OpenConnection first runs
        /// and returns false. GetFactory throws if the invariant name is not registered with
        /// DbProviderFactories.
        /// </summary>
        public DatabaseOperator(string sProvider, string sConnectionString)
        {
            provider = DbProviderFactories.GetFactory(sProvider);
            connection = provider.CreateConnection();
            connection.ConnectionString = sConnectionString;
            command = provider.CreateCommand();
            // This default applies to every procedure and text query on the shared command until
            // OperationTimeout changes it. It does not reach the SqlConnection that BulkSave
            // opens.
            command.CommandTimeout = 1800;      // 30 minutes
            command.Connection = connection;

            connectionString = sConnectionString;
        }

        /// <summary>
        /// Reads and writes the shared command's CommandTimeout in seconds. The null guards make a
        /// get return 0 and a set do nothing when no command exists. For SqlClient, 0 means wait
        /// without limit and a negative value is rejected by the command.
        /// </summary>
        public int OperationTimeout
        {
            get
            {
                if(null != command)
                {
                    return command.CommandTimeout;
                }

                return 0;
            }
            set
            {
                if(null != command)
                {
                    command.CommandTimeout = value;
                }
            }
        }

        /// <summary>
        /// Makes the shared connection usable and reports the result as a bool instead of throwing.
        /// A Broken connection is closed first, because ADO.NET only opens a connection that is in
        /// the Closed state. Any state other than Open then leads to Open(). Errors are traced and
        /// turned into false. The callers in this class do not branch on the result, so a failed
        /// open surfaces later as an exception from the execute call.
        /// </summary>
        public bool OpenConnection()
        {
            try
            {
                // If connection is corrupted in some way - close it first
                if (connection.State == ConnectionState.Broken)
                    connection.Close();

                // Example: a Closed connection is opened, and an Open one is left alone, so
                // consecutive method calls reuse it at no cost. A Connecting state would still
                // reach Open() and throw, which the catch turns into false.
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return true;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("The following error has occurred in the DatabaseOperator.OpenConnection() class method while communicating with SharePoint: [{0}, {1}].", 
                                                    exc.Message, exc.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Closes the shared connection unless it is already Closed, so a second call has no
        /// further effect. Errors are traced and not rethrown. The next stored-procedure call
        /// reopens the connection through OpenConnection.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                if (connection.State != ConnectionState.Closed)
                    connection.Close();
            }
            catch(Exception exc)
            {
                System.Diagnostics.Trace.TraceError("The following error has occurred in the DatabaseOperator.CloseConnection() class method while communicating with SharePoint: [{0}, {1}].",
                                                    exc.Message, exc.StackTrace);
            }
        }

        /// <summary>
        /// Writes whole DataTables on a fresh SqlConnection built from the stored connection
        /// string. This is independent of the shared provider connection and its 1800-second
        /// command timeout. The using block disposes the connection even if the open or the write
        /// throws. Nothing is caught here, so exceptions reach the caller without a trace line.
        /// </summary>
        public void BulkSave(DataTable[] tables, string[] destinations)
        {
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                ((IOpenConnectionOperation)new TimeoutOpenSqlConnection(sqlConnection)).Open();
                // The factory supplies the bulk-copy writer for this open connection together with
                // a TimeoutRegistryReader. The tables and destination names are passed through
                // unchanged, so any check on their lengths or contents happens inside the writer.
                DatabaseToolsFactory
                    .GetBulkCopyManager(sqlConnection, new TimeoutRegistryReader())
                    .WriteToDatabase(tables, destinations);
                // Closes explicitly before the using block disposes the connection. Disposal would
                // close it as well.
                sqlConnection.Close();
            }
        }        

        /// <summary>
        /// Add session
        /// </summary>
        public void AddSession(IConfRepSession Session, bool bIfZeroSession, string sManagedObject)
        {
            // Opens if needed, then chooses the zero-session or the ordinary add procedure from
            // bIfZeroSession. Both receive the same @sTaskInfo and @dDateTime inputs. There is no
            // try/catch, so a failure propagates to the caller without a trace line.
            OpenConnection();
            if (bIfZeroSession)
            {
                command.CommandText = spAddZeroSession;
            }
            else
            {
                command.CommandText = spAddSession;
            }
            command.CommandType = CommandType.StoredProcedure;

            DbParameter taskInfoParam = provider.CreateParameter();
            taskInfoParam.ParameterName = "@sTaskInfo";
            taskInfoParam.DbType = DbType.String;
            taskInfoParam.Direction = ParameterDirection.Input;
            taskInfoParam.Value = sManagedObject;
            command.Parameters.Add(taskInfoParam);

            DbParameter dateTimeParam = provider.CreateParameter();
            dateTimeParam.ParameterName = "@dDateTime";
            dateTimeParam.DbType = DbType.DateTime;
            dateTimeParam.Direction = ParameterDirection.Input;
            // The session date is sent as its DateTime.ToString() text in the current culture
            // while the parameter is typed DateTime. The provider has to convert that text back
            // into a date, so the culture format must be one the provider can read.
            dateTimeParam.Value = Session.SessionDate.ToString();
            command.Parameters.Add(dateTimeParam);

            command.ExecuteNonQuery();
            // Cleared only after a successful execute. The next call on this instance expects to
            // start with an empty collection.
            command.Parameters.Clear();
        }

        /// <summary>
        /// Add session (return session id) 
        /// </summary>
        public int AddSessionReturnId(IConfRepSession Session, bool bIfZeroSession, string sManagedObject)
        {
            // Same inputs as AddSession, plus an Int32 output @SessionId that the procedure fills
            // with an id. Failures are traced with the full exception text and then rethrown, so
            // the caller still sees them.
            try
            {
                OpenConnection();
                if (bIfZeroSession)
                {
                    // The zero-session procedure name comes from ResourceLoader, as does the name
                    // in the other branch.
                    command.CommandText = spAddZeroSessionReturnId;
                }
                else
                {
                    command.CommandText = spAddSessionReturnId;
                }

                command.CommandType = CommandType.StoredProcedure;

                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@sTaskInfo";
                taskInfoParam.DbType = DbType.String;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = sManagedObject;
                command.Parameters.Add(taskInfoParam);

                DbParameter dateTimeParam = provider.CreateParameter();
                dateTimeParam.ParameterName = "@dDateTime";
                dateTimeParam.DbType = DbType.DateTime;
                dateTimeParam.Direction = ParameterDirection.Input;
                dateTimeParam.Value = Session.SessionDate.ToString();
                command.Parameters.Add(dateTimeParam);

                DbParameter outputParam = provider.CreateParameter();
                outputParam.ParameterName = "@SessionId";
                outputParam.DbType = DbType.Int32;
                outputParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(outputParam);

                command.ExecuteNonQuery();
                int retVal = 0;
                // The output is read by name after ExecuteNonQuery. A SQL NULL arrives as DBNull,
                // whose ToString() is an empty string, so the method returns 0 instead of
                // throwing. Example: if the procedure sets @SessionId to 42, the text is "42" and
                // the result is 42.
                string outputValueStr = command.Parameters["@SessionId"].Value.ToString();
                if(!string.IsNullOrEmpty(outputValueStr))
                {
                    retVal = Convert.ToInt32(outputValueStr);
                }

                command.Parameters.Clear();

                return retVal;
            }
            
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at AddSessionReturnId = > {0}", new object[] { exc.ToString() });
               
                throw;
            }
            
        }

        /// <summary>
        /// Add session (return session id) 
        /// </summary>
        public int AddSessionReturnId(IConfRepSession Session, bool bIfZeroSession, string sManagedObject, int productCode)
        {
            // Product-code overload. The flow matches the three-argument version, but it calls the
            // ByProductCode procedures and adds @ProductCode. Before that, it empties any
            // parameters left on the shared command, so an earlier call that stopped before its
            // own Clear cannot add stray parameters here.
            try
            {
                OpenConnection();
                if (bIfZeroSession)
                {
                    command.CommandText = spAddZeroSessionReturnIdByProductCode;
                }
                else
                {
                    command.CommandText = spAddSessionReturnIdByProductCode;
                }

                command.CommandType = CommandType.StoredProcedure;
                if (command.Parameters != null && command.Parameters.Count > 0)
                {
                    command.Parameters.Clear();
                }
                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@sTaskInfo";
                taskInfoParam.DbType = DbType.String;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = sManagedObject;
                command.Parameters.Add(taskInfoParam);

                DbParameter dateTimeParam = provider.CreateParameter();
                dateTimeParam.ParameterName = "@dDateTime";
                dateTimeParam.DbType = DbType.DateTime;
                dateTimeParam.Direction = ParameterDirection.Input;
                dateTimeParam.Value = Session.SessionDate.ToString();
                command.Parameters.Add(dateTimeParam);

                DbParameter productCodeParam = provider.CreateParameter();
                productCodeParam.ParameterName = "@ProductCode";
                productCodeParam.DbType = DbType.Int32;
                productCodeParam.Direction = ParameterDirection.Input;
                // productCode is passed as its decimal text under an Int32 type, so 3 is sent as
                // "3" and converted back by the provider. Most other product-code methods pass the
                // int itself.
                productCodeParam.Value = productCode.ToString();
                command.Parameters.Add(productCodeParam);

                DbParameter outputParam = provider.CreateParameter();
                outputParam.ParameterName = "@SessionId";
                outputParam.DbType = DbType.Int32;
                outputParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(outputParam);

                command.ExecuteNonQuery();
                int retVal = 0;
                string outputValueStr = command.Parameters["@SessionId"].Value.ToString();
                if (!string.IsNullOrEmpty(outputValueStr))
                {
                    retVal = Convert.ToInt32(outputValueStr);
                }

                command.Parameters.Clear();

                return retVal;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at AddSessionReturnId = > {0}", new object[] { exc.ToString() });

                throw;
            }

        }

        /// <summary>
        /// Delete session
        /// </summary>
        public void DeleteSession(IConfRepSession Session, bool bIfZeroSession, string sManagedObject)
        {
            // Deletes the session identified by managed-object text and session date. Errors are
            // traced and swallowed rather than rethrown, so the caller continues whether or not
            // the delete ran.
            try
            {
                OpenConnection();
                command.CommandText = spDeleteSession;

                command.CommandType = CommandType.StoredProcedure;

                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@sTaskInfo";
                taskInfoParam.DbType = DbType.String;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = sManagedObject;
                command.Parameters.Add(taskInfoParam);

                DbParameter dateTimeParam = provider.CreateParameter();
                dateTimeParam.ParameterName = "@dDateTime";
                dateTimeParam.DbType = DbType.DateTime;
                dateTimeParam.Direction = ParameterDirection.Input;
                // The date goes through ConvertToString, which is plain DateTime.ToString(). The
                // text therefore has the same form that AddSession sends for the same session
                // date.
                dateTimeParam.Value = ConvertToString(Session.SessionDate);
                command.Parameters.Add(dateTimeParam);

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at DeleteObject = > {0}", new object[] { exc.ToString() });
            }
        }

        public void DeleteSession(IConfRepSession Session, bool bIfZeroSession, string sManagedObject, int productCode)
        {
            try
            {
                OpenConnection();                
                command.CommandText = spDeleteSessionByProductCode;

                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Clear();
                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@sTaskInfo";
                taskInfoParam.DbType = DbType.String;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = sManagedObject;
                command.Parameters.Add(taskInfoParam);

                DbParameter dateTimeParam = provider.CreateParameter();
                dateTimeParam.ParameterName = "@dDateTime";
                dateTimeParam.DbType = DbType.DateTime;
                dateTimeParam.Direction = ParameterDirection.Input;
                dateTimeParam.Value = ConvertToString(Session.SessionDate);
                command.Parameters.Add(dateTimeParam);

                DbParameter productCodeParam = provider.CreateParameter();
                productCodeParam.ParameterName = "@ProductCode";
                productCodeParam.DbType = DbType.Int32;
                productCodeParam.Direction = ParameterDirection.Input;
                productCodeParam.Value = productCode;
                command.Parameters.Add(productCodeParam);

                command.ExecuteNonQuery();
                command.Parameters.Clear(); 
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at DeleteObject = > {0}", new object[] { exc.ToString() });
            }
        }

        public void DeleteZeroSession(string sManagedObject)
        {
            try
            {
                OpenConnection();
                command.CommandText = spDeleteZeroSession;

                command.CommandType = CommandType.StoredProcedure;

                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@sTaskInfo";
                taskInfoParam.DbType = DbType.String;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = sManagedObject;
                command.Parameters.Add(taskInfoParam);

                command.ExecuteNonQuery();
                command.Parameters.Clear(); 
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at DeleteZeroSession = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        public void DeleteZeroSession(string sManagedObject, int productCode)
        {
            try
            {
                OpenConnection();
                command.CommandText = spDeleteZeroSessionByProductCode;

                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Clear();
                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@sTaskInfo";
                taskInfoParam.DbType = DbType.String;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = sManagedObject;
                command.Parameters.Add(taskInfoParam);
                DbParameter productCodeParam = provider.CreateParameter();
                productCodeParam.ParameterName = "@ProductCode";
                productCodeParam.DbType = DbType.Int32;
                productCodeParam.Direction = ParameterDirection.Input;
                productCodeParam.Value = productCode;
                command.Parameters.Add(productCodeParam);

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at DeleteZeroSession = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        /// <summary>
        /// Deletes one GPO object, identified by its GUID text, within a numeric session.
        /// Parameters are cleared first. Errors are traced and rethrown.
        /// </summary>
        public void DeleteGPOObject(int sessionId, string gpoGuid)
        {
            try
            {
                OpenConnection();
                command.CommandText = spDeleteGPOObjectByGuidAndSessionId;
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Clear();
                DbParameter gpoGuidParam = provider.CreateParameter();
                gpoGuidParam.ParameterName = "@GPOGUID";
                gpoGuidParam.DbType = DbType.String;
                gpoGuidParam.Direction = ParameterDirection.Input;
                gpoGuidParam.Value = gpoGuid;
                command.Parameters.Add(gpoGuidParam);

                DbParameter sessionParam = provider.CreateParameter();
                sessionParam.ParameterName = "@SessionId";
                sessionParam.DbType = DbType.Int32;
                sessionParam.Direction = ParameterDirection.Input;
                sessionParam.Value = sessionId;
                command.Parameters.Add(sessionParam);

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at DeleteZeroSession = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        public DateTime GetZeroSessionFullDateTime(string managedObject)
        {
            try
            {
                OpenConnection();
                command.CommandText = spGetZeroSessionFullDateTime;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@sTaskInfo";
                taskInfoParam.DbType = DbType.String;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = managedObject;
                command.Parameters.Add(taskInfoParam);

                DbParameter dateTimeParam = provider.CreateParameter();
                dateTimeParam.ParameterName = "@SessionDateTime";
                dateTimeParam.DbType = DbType.DateTime;
                dateTimeParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(dateTimeParam);

                command.ExecuteNonQuery();
                DateTime retVal = DateTime.MinValue;
                string loggingDateTime = command.Parameters["@SessionDateTime"].Value.ToString();
                if (!string.IsNullOrEmpty(loggingDateTime))
                {
                    // The output DateTime is turned into text with ToString() and parsed back with
                    // Convert.ToDateTime, both in the current culture. The default general format
                    // has no fractional seconds, so a value with milliseconds comes back cut to
                    // whole seconds.
                    retVal = Convert.ToDateTime(loggingDateTime);
                }

                command.Parameters.Clear();

                return retVal;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at GetZeroSessionFullDateTime = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        public DateTime GetZeroSessionFullDateTime(string managedObject, int productCode)
        {
            try
            {
                OpenConnection();
                command.CommandText = spGetZeroSessionFullDateTimeByProductCode;
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Clear();

                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@sTaskInfo";
                taskInfoParam.DbType = DbType.String;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = managedObject;
                command.Parameters.Add(taskInfoParam);

                DbParameter productCodeParam = provider.CreateParameter();
                productCodeParam.ParameterName = "@ProductCode";
                productCodeParam.DbType = DbType.Int32;
                productCodeParam.Direction = ParameterDirection.Input;
                productCodeParam.Value = productCode;
                command.Parameters.Add(productCodeParam);

                DbParameter dateTimeParam = provider.CreateParameter();
                dateTimeParam.ParameterName = "@SessionDateTime";
                dateTimeParam.DbType = DbType.DateTime;
                dateTimeParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(dateTimeParam);

                command.ExecuteNonQuery();
                DateTime retVal = DateTime.MinValue;
                string loggingDateTime = command.Parameters["@SessionDateTime"].Value.ToString();
                if (!string.IsNullOrEmpty(loggingDateTime))
                {
                    retVal = Convert.ToDateTime(loggingDateTime);
                }

                command.Parameters.Clear();

                return retVal;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at GetZeroSessionFullDateTime = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }
           

        public void SetFullSessionDateTime(int SessionId, DateTime dt)
        {
            try
            {
                OpenConnection();
                command.CommandText = spSetSessionFullDateTime;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter sessionParam = provider.CreateParameter();
                sessionParam.ParameterName = "@SessionId";
                sessionParam.DbType = DbType.Int32;
                sessionParam.Direction = ParameterDirection.Input;
                sessionParam.Value = SessionId;
                command.Parameters.Add(sessionParam);

                DbParameter dateTimeParam = provider.CreateParameter();
                dateTimeParam.ParameterName = "@SessionDateTime";
                dateTimeParam.DbType = DbType.DateTime;
                dateTimeParam.Direction = ParameterDirection.Input;
                // dt is sent as ToString() text under a DateTime type. Only what the current
                // culture's general format shows reaches the procedure, which leaves out
                // fractional seconds.
                dateTimeParam.Value = dt.ToString();
                command.Parameters.Add(dateTimeParam);

                command.ExecuteNonQuery();
                command.Parameters.Clear(); 
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at SetFullSessionDateTime = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }
        

        /// <summary>
        /// Add object (return guid)
        /// </summary>
        public int AddObjectReturnGuid(IConfRepObject newObject, string sManagedObject)
        {
            // Adds an object described by IConfRepObject. The session is found from the
            // managed-object text and the object's session date. The method returns the integer
            // written to the output named @GUID, which is typed Int32, or 0 when that output is
            // NULL. Failures are traced and rethrown.
            try
            {
                OpenConnection();
                command.CommandText = spAddObjectReturnGuid;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@sTaskInfo";
                taskInfoParam.DbType = DbType.String;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = sManagedObject;
                command.Parameters.Add(taskInfoParam);

                DbParameter dateTimeParam = provider.CreateParameter();
                dateTimeParam.ParameterName = "@dDateTime";
                dateTimeParam.DbType = DbType.DateTime;
                dateTimeParam.Direction = ParameterDirection.Input;
                // The date is taken from the object's own Session, not from a separate argument,
                // so the object must already carry the session it belongs to.
                dateTimeParam.Value = ConvertToString(newObject.Session.SessionDate);
                command.Parameters.Add(dateTimeParam);

                DbParameter objectTypeParam = provider.CreateParameter();
                objectTypeParam.ParameterName = "@sObjectType";
                objectTypeParam.DbType = DbType.String;
                objectTypeParam.Direction = ParameterDirection.Input;
                objectTypeParam.Value = newObject.ObjectType;
                command.Parameters.Add(objectTypeParam);

                DbParameter guidParam = provider.CreateParameter();
                guidParam.ParameterName = "@sGuid";
                guidParam.DbType = DbType.String;
                guidParam.Direction = ParameterDirection.Input;
                guidParam.Value = newObject.ObjectGUID;
                command.Parameters.Add(guidParam);

                DbParameter objectNameParam = provider.CreateParameter();
                objectNameParam.ParameterName = "@sObjectName";
                objectNameParam.DbType = DbType.String;
                objectNameParam.Direction = ParameterDirection.Input;
                objectNameParam.Value = newObject.ObjectName;
                command.Parameters.Add(objectNameParam);

                DbParameter objectPathParam = provider.CreateParameter();
                objectPathParam.ParameterName = "@sObjectPath";
                objectPathParam.DbType = DbType.String;
                objectPathParam.Direction = ParameterDirection.Input;
                objectPathParam.Value = newObject.ObjectPath;
                command.Parameters.Add(objectPathParam);

                // prepare output parameter
                DbParameter outputParam = provider.CreateParameter();
                outputParam.ParameterName = "@GUID";
                outputParam.DbType = DbType.Int32;
                outputParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(outputParam);

                command.ExecuteNonQuery();
                int retVal = 0;
                string outputValueStr = command.Parameters["@GUID"].Value.ToString();
                if (!string.IsNullOrEmpty(outputValueStr))
                {
                    retVal = Convert.ToInt32(outputValueStr);
                }

                command.Parameters.Clear();

                return retVal;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at AddObjectReturnGuid = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }


        /// <summary>
        /// Add object
        /// </summary>
        public void AddObject(IConfRepObject newObject, string sManagedObject)
        {
            // Takes the same inputs as AddObjectReturnGuid but runs the procedure without an
            // output. There is no try/catch, so a failure propagates to the caller without the
            // error trace that most methods write.
            OpenConnection();
            // Logged before the call so that a later failure can be matched in the trace to this
            // object's name and GUID.
            System.Diagnostics.Trace.TraceInformation("Adding object [{0}] with guid=[{1}]...",
                newObject.ObjectName, newObject.ObjectGUID);

            {
                command.CommandText = spAddObject;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@sTaskInfo";
                taskInfoParam.DbType = DbType.String;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = sManagedObject;
                command.Parameters.Add(taskInfoParam);

                DbParameter dateTimeParam = provider.CreateParameter();
                dateTimeParam.ParameterName = "@dDateTime";
                dateTimeParam.DbType = DbType.DateTime;
                dateTimeParam.Direction = ParameterDirection.Input;
                dateTimeParam.Value = ConvertToString(newObject.Session.SessionDate);
                command.Parameters.Add(dateTimeParam);

                DbParameter objectTypeParam = provider.CreateParameter();
                objectTypeParam.ParameterName = "@sObjectType";
                objectTypeParam.DbType = DbType.String;
                objectTypeParam.Direction = ParameterDirection.Input;
                objectTypeParam.Value = newObject.ObjectType;
                command.Parameters.Add(objectTypeParam);

                DbParameter guidParam = provider.CreateParameter();
                guidParam.ParameterName = "@sGuid";
                guidParam.DbType = DbType.String;
                guidParam.Direction = ParameterDirection.Input;
                guidParam.Value = newObject.ObjectGUID;
                command.Parameters.Add(guidParam);

                DbParameter objectNameParam = provider.CreateParameter();
                objectNameParam.ParameterName = "@sObjectName";
                objectNameParam.DbType = DbType.String;
                objectNameParam.Direction = ParameterDirection.Input;
                objectNameParam.Value = newObject.ObjectName;
                command.Parameters.Add(objectNameParam);

                DbParameter objectPathParam = provider.CreateParameter();
                objectPathParam.ParameterName = "@sObjectPath";
                objectPathParam.DbType = DbType.String;
                objectPathParam.Direction = ParameterDirection.Input;
                objectPathParam.Value = newObject.ObjectPath;
                command.Parameters.Add(objectPathParam);

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }

        /// <summary>
        /// Remove object
        /// </summary>
        public void RemoveObject(int session, string guid)
        {
            // Removes one object, given by GUID text, from a numeric session. The session number
            // travels in a parameter named @sessionguid, typed Int32. Errors are traced and
            // swallowed, so the caller continues either way.
            try
            {
                OpenConnection();

                System.Diagnostics.Trace.TraceInformation("Removing object with guid=[{0}]...", guid);

                command.CommandText = spDeleteObject;
                command.CommandType = CommandType.StoredProcedure;
                DbParameter sessionParam = provider.CreateParameter();
                sessionParam.ParameterName = "@sessionguid";
                sessionParam.DbType = DbType.Int32;
                sessionParam.Direction = ParameterDirection.Input;
                sessionParam.Value = session;
                command.Parameters.Add(sessionParam);

                DbParameter objectParam = provider.CreateParameter();
                objectParam.ParameterName = "@objectguid";
                objectParam.DbType = DbType.String;
                objectParam.Direction = ParameterDirection.Input;
                objectParam.Value = guid;
                command.Parameters.Add(objectParam);

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at RemoveComputer = > {0}\n", new object[] { exc.ToString() });
            }
        }

        /// <summary>
        /// UpdateOrganizationUnit
        /// </summary>
        public void UpdateOrganizationUnitPaths(IConfRepPropertyValue newObject, int sessionId)
        {
            // Sends a session id, the original and friendly property names, and the old and new
            // values to the spUpdateOrganizationUnit procedure. Which stored paths change is
            // decided inside that procedure. Errors are traced and rethrown.
            try
            {
                OpenConnection();

                command.CommandText = spUpdateOrganizationUnit;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter sessionParam = provider.CreateParameter();
                sessionParam.ParameterName = "@SessionId";
                sessionParam.DbType = DbType.Int32;
                sessionParam.Direction = ParameterDirection.Input;
                sessionParam.Value = sessionId;
                command.Parameters.Add(sessionParam);

                DbParameter originalPropertyNameParam = provider.CreateParameter();
                originalPropertyNameParam.ParameterName = "@sOriginalName";
                originalPropertyNameParam.DbType = DbType.String;
                originalPropertyNameParam.Direction = ParameterDirection.Input;
                originalPropertyNameParam.Value = newObject.ObjectProperty.ObjectOriginalPropertyName;
                command.Parameters.Add(originalPropertyNameParam);

                DbParameter propertyNameParam = provider.CreateParameter();
                propertyNameParam.ParameterName = "@sPropertyName";
                propertyNameParam.DbType = DbType.String;
                propertyNameParam.Direction = ParameterDirection.Input;
                propertyNameParam.Value = newObject.ObjectProperty.ObjectPropertyName;
                command.Parameters.Add(propertyNameParam);

                DbParameter valueBeforeParam = provider.CreateParameter();
                valueBeforeParam.ParameterName = "@sValueBefore";
                valueBeforeParam.DbType = DbType.String;
                valueBeforeParam.Direction = ParameterDirection.Input;
                // BeforeValue supplies the old text and Value the new one. Both are sent as
                // strings, so the procedure can match on the old value and write the new one.
                valueBeforeParam.Value = newObject.BeforeValue;
                command.Parameters.Add(valueBeforeParam);

                DbParameter valueAfterParam = provider.CreateParameter();
                valueAfterParam.ParameterName = "@sValueAfter";
                valueAfterParam.DbType = DbType.String;
                valueAfterParam.Direction = ParameterDirection.Input;
                valueAfterParam.Value = newObject.Value;
                command.Parameters.Add(valueAfterParam);

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at UpdateOrganizationUnitPaths = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        public void UpdateMembersPaths(IConfRepPropertyValue newObject, string propName, int sessionId)
        {
            try
            {
                OpenConnection();

                command.CommandText = spUpdateMembersPaths;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter sessionParam = provider.CreateParameter();
                sessionParam.ParameterName = "@SessionId";
                sessionParam.DbType = DbType.Int32;
                sessionParam.Direction = ParameterDirection.Input;
                sessionParam.Value = sessionId;
                command.Parameters.Add(sessionParam);

                DbParameter originalPropertyNameParam = provider.CreateParameter();
                originalPropertyNameParam.ParameterName = "@sPropName";
                originalPropertyNameParam.DbType = DbType.String;
                originalPropertyNameParam.Direction = ParameterDirection.Input;
                originalPropertyNameParam.Value = propName;
                command.Parameters.Add(originalPropertyNameParam);                

                DbParameter valueBeforeParam = provider.CreateParameter();
                valueBeforeParam.ParameterName = "@sValueBefore";
                valueBeforeParam.DbType = DbType.String;
                valueBeforeParam.Direction = ParameterDirection.Input;
                valueBeforeParam.Value = newObject.BeforeValue;
                command.Parameters.Add(valueBeforeParam);

                DbParameter valueAfterParam = provider.CreateParameter();
                valueAfterParam.ParameterName = "@sValueAfter";
                valueAfterParam.DbType = DbType.String;
                valueAfterParam.Direction = ParameterDirection.Input;
                valueAfterParam.Value = newObject.Value;
                command.Parameters.Add(valueAfterParam);

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at UpdateMembersPaths = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        /// <summary>
        /// Add or update property 
        /// </summary>
        public void AddUpdateProperty(IConfRepPropertyValue newObject, string sManagedObject)
        {
            // Adds or updates one property value. The session is located by managed-object text
            // plus the object's session date, and the object by its GUID text. The property is
            // identified by both its original and its friendly name. Errors are traced and
            // rethrown.
            try
            {
                OpenConnection();
                command.CommandText = spAddUpdateProperty;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@sTaskInfo";
                taskInfoParam.DbType = DbType.String;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = sManagedObject;
                command.Parameters.Add(taskInfoParam);

                DbParameter dateTimeParam = provider.CreateParameter();
                dateTimeParam.ParameterName = "@dDateTime";
                dateTimeParam.DbType = DbType.DateTime;
                dateTimeParam.Direction = ParameterDirection.Input;
                dateTimeParam.Value = ConvertToString(newObject.Session.SessionDate);
                command.Parameters.Add(dateTimeParam);

                DbParameter guidParam = provider.CreateParameter();
                guidParam.ParameterName = "@sGuid";
                guidParam.DbType = DbType.String;
                guidParam.Direction = ParameterDirection.Input;
                guidParam.Value = newObject.ObjectGUID;
                command.Parameters.Add(guidParam);

                DbParameter originalPropertyNameParam = provider.CreateParameter();
                originalPropertyNameParam.ParameterName = "@sOriginalName";
                originalPropertyNameParam.DbType = DbType.String;
                originalPropertyNameParam.Direction = ParameterDirection.Input;
                originalPropertyNameParam.Value = newObject.ObjectProperty.ObjectOriginalPropertyName;
                command.Parameters.Add(originalPropertyNameParam);

                DbParameter propertyNameParam = provider.CreateParameter();
                propertyNameParam.ParameterName = "@sPropertyName";
                propertyNameParam.DbType = DbType.String;
                propertyNameParam.Direction = ParameterDirection.Input;
                propertyNameParam.Value = newObject.ObjectProperty.ObjectPropertyName;
                command.Parameters.Add(propertyNameParam);

                DbParameter propertyValueParam = provider.CreateParameter();
                propertyValueParam.ParameterName = "@sPropertyValue";
                propertyValueParam.DbType = DbType.String;
                propertyValueParam.Direction = ParameterDirection.Input;
                propertyValueParam.Value = newObject.Value;
                command.Parameters.Add(propertyValueParam);

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at AddUpdateProperty = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        /// <summary>
        /// Add property
        /// </summary>
        public void AddProperty(IConfRepPropertyValue newObject, int guid)
        {
            // Inserts one property for an object identified by its integer id in @nGuid. The int
            // is sent as its text under an Int32 type. The names and value come from newObject,
            // just as in AddUpdateProperty.
            try
            {
                OpenConnection();
                command.CommandText = spAddProperty;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter guidParam = provider.CreateParameter();
                guidParam.ParameterName = "@nGuid";
                guidParam.DbType = DbType.Int32;
                guidParam.Direction = ParameterDirection.Input;
                guidParam.Value = guid.ToString();
                command.Parameters.Add(guidParam);

                DbParameter originalPropertyNameParam = provider.CreateParameter();
                originalPropertyNameParam.ParameterName = "@sOriginalName";
                originalPropertyNameParam.DbType = DbType.String;
                originalPropertyNameParam.Direction = ParameterDirection.Input;
                originalPropertyNameParam.Value = newObject.ObjectProperty.ObjectOriginalPropertyName;
                command.Parameters.Add(originalPropertyNameParam);

                DbParameter propertyNameParam = provider.CreateParameter();
                propertyNameParam.ParameterName = "@sPropertyName";
                propertyNameParam.DbType = DbType.String;
                propertyNameParam.Direction = ParameterDirection.Input;
                propertyNameParam.Value = newObject.ObjectProperty.ObjectPropertyName;
                command.Parameters.Add(propertyNameParam);

                DbParameter propertyValueParam = provider.CreateParameter();
                propertyValueParam.ParameterName = "@sPropertyValue";
                propertyValueParam.DbType = DbType.String;
                propertyValueParam.Direction = ParameterDirection.Input;
                propertyValueParam.Value = newObject.Value;
                command.Parameters.Add(propertyValueParam);

                try
                {
                    // This inner catch swallows every execute failure, not only the one its
                    // comment names. The outer catch therefore only sees errors raised while the
                    // parameters are being built, and those are traced and rethrown.
                    command.ExecuteNonQuery();
                }
                catch
                { 
                    // Violation in characterset must be ignored
                    // In this case we can't insert the property
                }
                // Reached whether or not the execute failed, because of the inner catch. A
                // swallowed failure still leaves the command with an empty parameter collection.
                command.Parameters.Clear();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at AddProperty = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        /// <summary>
        /// Update doubled property
        /// </summary>
        public void UpdateDoubledProperty(int session, IConfRepPropertyValue newObject, string sFieldName)
        {
            // Runs a text command rather than a stored procedure. The statement template comes
            // from spUpdateDoubledPropertyNoSessionId, and only the property value is bound as a
            // parameter.
            try
            {
                OpenConnection();

                command.CommandType = CommandType.Text;
                // String.Format puts ObjectGUID into placeholder {0}, the session number as text
                // into {1} and sFieldName into {2}. These go directly into the SQL text, so each
                // must already be valid at its position in the template. The property value
                // travels separately as @sPropertyValue.
                command.CommandText = String.Format(spUpdateDoubledPropertyNoSessionId(), new object[] { newObject.ObjectGUID, session.ToString(), sFieldName });

                command.Parameters.Clear();
                // A SqlClient SqlParameter is added directly instead of one created by the
                // factory. This method therefore needs the shared command to be a SqlClient
                // command.
                command.Parameters.Add(new SqlParameter("@sPropertyValue", newObject.Value));
                command.ExecuteNonQuery();

                command.Parameters.Clear();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at UpdateDoubledProperty = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        /// <summary>
        /// GetAvailableSessions
        /// </summary>
        public List<IConfRepSession> GetAvailableSessions(string sManagedObject)
        {
            // Lists the session dates stored for a managed object. The adapter runs the shared
            // command as its SelectCommand and fills a new table. When the result has exactly one
            // column, each row becomes a ConfRepSession. Errors from opening or filling propagate
            // to the caller.
            OpenConnection();
            command.CommandText = spAvailableSessions;
            command.CommandType = CommandType.StoredProcedure;


            DbParameter taskInfoParam = provider.CreateParameter();
            taskInfoParam.ParameterName = "@sTaskInfo";
            taskInfoParam.DbType = DbType.String;
            taskInfoParam.Direction = ParameterDirection.Input;
            taskInfoParam.Value = sManagedObject;
            command.Parameters.Add(taskInfoParam);

            DbDataAdapter adapter = provider.CreateDataAdapter();
            adapter.SelectCommand = command;
            DataTable t = new DataTable();

            adapter.Fill(t);
            List<IConfRepSession> lstSessions = new List<IConfRepSession>();

            // A result whose column count is not exactly one returns the empty list rather than
            // guessing which column holds the date. A one-column result with no rows also returns
            // an empty list.
            if (t.Columns.Count != 1)
                return lstSessions;

            foreach (DataRow r in t.Rows)
            {
                try
                {
                    DateTime dt;
                    // The first field is converted to text, parsed with the current culture, and
                    // then passed through ToLocalTime. Text without an offset parses to an
                    // Unspecified kind, which ToLocalTime treats as UTC, so the time shifts by the
                    // local offset. Example: at UTC+2, a stored 10:00 becomes 12:00.
                    dt = DateTime.Parse(r.ItemArray[0].ToString());
                    ConfRepSession sess = new ConfRepSession(dt.ToLocalTime());
                    lstSessions.Add(sess);
                }
                catch (Exception exc)
                {
                    // A row that fails to parse is traced and skipped, not fatal. Three rows with
                    // one bad value therefore produce a list of two sessions.
                    System.Diagnostics.Trace.TraceError("Error GetAvailableSessions = > {0}\n{1}", new object[] { exc.Message, exc.StackTrace });
                }

            }
            return lstSessions;
        }

        public List<IConfRepSession> GetAvailableSessions(string sManagedObject, int productCode)
        {
            OpenConnection();
            command.CommandText = spAvailableSessionsByProductCode;
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.Clear();
            DbParameter taskInfoParam = provider.CreateParameter();
            taskInfoParam.ParameterName = "@sTaskInfo";
            taskInfoParam.DbType = DbType.String;
            taskInfoParam.Direction = ParameterDirection.Input;
            taskInfoParam.Value = sManagedObject;
            command.Parameters.Add(taskInfoParam);

            DbParameter productCodeParam = provider.CreateParameter();
            productCodeParam.ParameterName = "@ProductCode";
            productCodeParam.DbType = DbType.Int32;
            productCodeParam.Direction = ParameterDirection.Input;
            productCodeParam.Value = productCode.ToString();
            command.Parameters.Add(productCodeParam);

            DbDataAdapter adapter = provider.CreateDataAdapter();
            adapter.SelectCommand = command;
            DataTable t = new DataTable();

            adapter.Fill(t);
            List<IConfRepSession> lstSessions = new List<IConfRepSession>();

            if (t.Columns.Count != 1)
                return lstSessions;

            foreach (DataRow r in t.Rows)
            {
                try
                {
                    DateTime dt;
                    dt = DateTime.Parse(r.ItemArray[0].ToString());
                    ConfRepSession sess = new ConfRepSession(dt.ToLocalTime());
                    lstSessions.Add(sess);
                }
                catch (Exception exc)
                {
                    System.Diagnostics.Trace.TraceError("Error GetAvailableSessions = > {0}\n{1}", new object[] { exc.Message, exc.StackTrace });
                }

            }
            return lstSessions;
        }

        /// <summary>
        /// GetZeroSessionDateTime
        /// </summary>
        public DateTime GetZeroSessionDateTime(string sManagedObject)
        {
            // Reads the zero session's date for a managed object through the @dDateTime output. It
            // returns DateTime.MinValue when the procedure leaves the output NULL. There is no
            // try/catch, so failures propagate without a trace line.
            OpenConnection();
            command.CommandText = spGetZeroSessionDateTime;
            command.CommandType = CommandType.StoredProcedure;

            DbParameter taskInfoParam = provider.CreateParameter();
            taskInfoParam.ParameterName = "@sTaskInfo";
            taskInfoParam.DbType = DbType.String;
            taskInfoParam.Direction = ParameterDirection.Input;
            taskInfoParam.Value = sManagedObject;
            command.Parameters.Add(taskInfoParam);

            DbParameter dtParam = provider.CreateParameter();
            dtParam.ParameterName = "@dDateTime";
            dtParam.DbType = DbType.DateTime;
            dtParam.Direction = ParameterDirection.Output;
            command.Parameters.Add(dtParam);

            // Get output parameter from query
            command.ExecuteNonQuery();
            DateTime retVal = DateTime.MinValue;
            string loggingDateTime = command.Parameters["@dDateTime"].Value.ToString();
            if (!string.IsNullOrEmpty(loggingDateTime))
            {
                retVal = Convert.ToDateTime(loggingDateTime);
            }

            command.Parameters.Clear();
            
            return retVal;
        }

        public DateTime GetZeroSessionDateTime(string sManagedObject, int productCode)
        {
            OpenConnection();
            command.CommandText = spGetZeroSessionDateTimeByProductCode;
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.Clear(); 
            
            DbParameter taskInfoParam = provider.CreateParameter();
            taskInfoParam.ParameterName = "@sTaskInfo";
            taskInfoParam.DbType = DbType.String;
            taskInfoParam.Direction = ParameterDirection.Input;
            taskInfoParam.Value = sManagedObject;
            command.Parameters.Add(taskInfoParam);

            DbParameter productCodeParam = provider.CreateParameter();
            productCodeParam.ParameterName = "@ProductCode";
            productCodeParam.DbType = DbType.Int32;
            productCodeParam.Direction = ParameterDirection.Input;
            productCodeParam.Value = productCode;
            command.Parameters.Add(productCodeParam);

            DbParameter dtParam = provider.CreateParameter();
            dtParam.ParameterName = "@dDateTime";
            dtParam.DbType = DbType.DateTime;
            dtParam.Direction = ParameterDirection.Output;
            command.Parameters.Add(dtParam);

            // Get output parameter from query
            command.ExecuteNonQuery();
            DateTime retVal = DateTime.MinValue;
            string loggingDateTime = command.Parameters["@dDateTime"].Value.ToString();
            if (!string.IsNullOrEmpty(loggingDateTime))
            {
                retVal = Convert.ToDateTime(loggingDateTime);
            }

            command.Parameters.Clear();
            return retVal;
        }

        /// <summary>
        /// AddObjectPropertyReturnId
        /// </summary>
        public int AddObjectPropertyReturnId(string original, string friendly)
        {
            // Registers a property by its original and friendly names and returns the id from
            // @ObjectPropertyId, or 0 when that output is NULL. The local variables are named
            // taskInfoParam and dateTimeParam, but here they carry @sOriginalName and
            // @sFriendlyName.
            try
            {
                OpenConnection();
                command.CommandText = spAddObjectPropertyReturnId;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@sOriginalName";
                taskInfoParam.DbType = DbType.String;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = original;
                command.Parameters.Add(taskInfoParam);

                DbParameter dateTimeParam = provider.CreateParameter();
                dateTimeParam.ParameterName = "@sFriendlyName";
                dateTimeParam.DbType = DbType.String;
                dateTimeParam.Direction = ParameterDirection.Input;
                dateTimeParam.Value = friendly;
                command.Parameters.Add(dateTimeParam);

                DbParameter outputParam = provider.CreateParameter();
                outputParam.ParameterName = "@ObjectPropertyId";
                outputParam.DbType = DbType.Int32;
                outputParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(outputParam);

                command.ExecuteNonQuery();
                int retVal = 0;
                string outputValueStr = command.Parameters["@ObjectPropertyId"].Value.ToString();
                if (!string.IsNullOrEmpty(outputValueStr))
                {
                    retVal = Convert.ToInt32(outputValueStr);
                }

                command.Parameters.Clear();

                return retVal;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at AddObjectPropertyReturnId = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        /// <summary>
        /// AddObjectTypeReturnId
        /// </summary>
        public int AddObjectTypeReturnId(string type)
        {
            // Returns the id for an object-type name from @ObjectTypeId, or 0 when NULL. Errors
            // are traced and rethrown.
            try
            {
                OpenConnection();
                command.CommandText = spAddObjectTypeReturnId;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@sObjectType";
                taskInfoParam.DbType = DbType.String;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = type;
                command.Parameters.Add(taskInfoParam);

                DbParameter outputParam = provider.CreateParameter();
                outputParam.ParameterName = "@ObjectTypeId";
                outputParam.DbType = DbType.Int32;
                outputParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(outputParam);

                command.ExecuteNonQuery();
                int retVal = 0;
                string outputValueStr = command.Parameters["@ObjectTypeId"].Value.ToString();
                if(!string.IsNullOrEmpty(outputValueStr))
                {
                    retVal = Convert.ToInt32(outputValueStr);
                }

                command.Parameters.Clear();

                return retVal;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at AddObjectTypeReturnId = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        // GetObjectsMaxIds

        public int GetObjectsMaxIds(int sessionId)
        {
            // Reads the current maximum object id for a session through the @ObjectsMaxIds output,
            // with NULL becoming 0. This method does not clear parameters before adding its own,
            // so it relies on the previous call having left the collection empty. The GPO variants
            // below clear first.
            try
            {
                OpenConnection();
                command.CommandText = spGetObjectsMaxIds;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter sessionIdParam = provider.CreateParameter();
                sessionIdParam.ParameterName = "@SessionId";
                sessionIdParam.DbType = DbType.Int32;
                sessionIdParam.Direction = ParameterDirection.Input;
                sessionIdParam.Value = sessionId;
                command.Parameters.Add(sessionIdParam);

                DbParameter outputParam = provider.CreateParameter();
                outputParam.ParameterName = "@ObjectsMaxIds";
                outputParam.DbType = DbType.Int32;
                outputParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(outputParam);

                command.ExecuteNonQuery();
                int retVal = 0;
                string outputValueStr = command.Parameters["@ObjectsMaxIds"].Value.ToString();
                if (!string.IsNullOrEmpty(outputValueStr))
                {
                    retVal = Convert.ToInt32(outputValueStr);
                }
                else
                {
                    retVal = 0;
                }

                command.Parameters.Clear();

                return retVal;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at GetObjectsMaxIds = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }
        /// <summary>
        /// GetGPOObjectsMaxIds
        /// </summary>
        public int GetGPOObjectsMaxIds(int sessionId)
        {
            // GPO variant. It uses the same @SessionId input and @ObjectsMaxIds output, but clears
            // leftover parameters first. A NULL result becomes 0.
            try
            {
                OpenConnection();
                command.CommandText = spGetGPOObjectsMaxIds;
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Clear();

                DbParameter sessionIdParam = provider.CreateParameter();
                sessionIdParam.ParameterName = "@SessionId";
                sessionIdParam.DbType = DbType.Int32;
                sessionIdParam.Direction = ParameterDirection.Input;
                sessionIdParam.Value = sessionId;
                command.Parameters.Add(sessionIdParam);

                DbParameter outputParam = provider.CreateParameter();
                outputParam.ParameterName = "@ObjectsMaxIds";
                outputParam.DbType = DbType.Int32;
                outputParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(outputParam);

                command.ExecuteNonQuery();
                int retVal = 0;
                string outputValueStr = command.Parameters["@ObjectsMaxIds"].Value.ToString();
                if (!string.IsNullOrEmpty(outputValueStr))
                {
                    retVal = Convert.ToInt32(outputValueStr);
                }
                else
                {
                    retVal = 0;
                }

                command.Parameters.Clear();

                return retVal;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at GetObjectsMaxIds = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }
        /// <summary>
        /// GetGPOFoldersMaxIds
        /// </summary>
        public int GetGPOFoldersMaxIds(int sessionId)
        {
            // GPO folder variant with the same parameter shape and the same NULL-to-0 rule. Only
            // the procedure name differs from GetGPOObjectsMaxIds.
            try
            {
                OpenConnection();
                command.CommandText = spGetGPOFoldersMaxIds;
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Clear();

                DbParameter sessionIdParam = provider.CreateParameter();
                sessionIdParam.ParameterName = "@SessionId";
                sessionIdParam.DbType = DbType.Int32;
                sessionIdParam.Direction = ParameterDirection.Input;
                sessionIdParam.Value = sessionId;
                command.Parameters.Add(sessionIdParam);

                DbParameter outputParam = provider.CreateParameter();
                outputParam.ParameterName = "@ObjectsMaxIds";
                outputParam.DbType = DbType.Int32;
                outputParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(outputParam);

                command.ExecuteNonQuery();
                int retVal = 0;
                string outputValueStr = command.Parameters["@ObjectsMaxIds"].Value.ToString();
                if (!string.IsNullOrEmpty(outputValueStr))
                {
                    retVal = Convert.ToInt32(outputValueStr);
                }
                else
                {
                    retVal = 0;
                }

                command.Parameters.Clear();

                return retVal;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at GetObjectsMaxIds = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }
        /// <summary>
        /// GetGPOPropertiesMaxIds
        /// </summary>
        public int GetGPOPropertiesMaxIds(int sessionId)
        {
            // GPO property variant. It still reads its result from an output named @ObjectsMaxIds,
            // so the output name does not change with the kind of id.
            try
            {
                OpenConnection();
                command.CommandText = spGetGPOPropertiesMaxIds;
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Clear();

                DbParameter sessionIdParam = provider.CreateParameter();
                sessionIdParam.ParameterName = "@SessionId";
                sessionIdParam.DbType = DbType.Int32;
                sessionIdParam.Direction = ParameterDirection.Input;
                sessionIdParam.Value = sessionId;
                command.Parameters.Add(sessionIdParam);

                DbParameter outputParam = provider.CreateParameter();
                outputParam.ParameterName = "@ObjectsMaxIds";
                outputParam.DbType = DbType.Int32;
                outputParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(outputParam);

                command.ExecuteNonQuery();
                int retVal = 0;
                string outputValueStr = command.Parameters["@ObjectsMaxIds"].Value.ToString();
                if (!string.IsNullOrEmpty(outputValueStr))
                {
                    retVal = Convert.ToInt32(outputValueStr);
                }
                else
                {
                    retVal = 0;
                }

                command.Parameters.Clear();

                return retVal;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at GetObjectsMaxIds = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }
        // GetPropertyValuesMaxIds
        public int GetPropertyValuesMaxIds(int sessionId)
        {
            // Reads the maximum property-value id for a session through @PropertyValueMaxIds, or 0
            // when NULL. The output name matches the input of the same name in
            // AddMultiPropertyValue.
            try
            {
                OpenConnection();
                command.CommandText = spGetPropertyValuesMaxIds;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter sessionIdParam = provider.CreateParameter();
                sessionIdParam.ParameterName = "@SessionId";
                sessionIdParam.DbType = DbType.Int32;
                sessionIdParam.Direction = ParameterDirection.Input;
                sessionIdParam.Value = sessionId;
                command.Parameters.Add(sessionIdParam);

                DbParameter outputParam = provider.CreateParameter();
                outputParam.ParameterName = "@PropertyValueMaxIds";
                outputParam.DbType = DbType.Int32;
                outputParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(outputParam);

                command.ExecuteNonQuery();
                int retVal = 0;
                string outputValueStr = command.Parameters["@PropertyValueMaxIds"].Value.ToString();
                if (!string.IsNullOrEmpty(outputValueStr))
                {
                    retVal = Convert.ToInt32(outputValueStr);
                }
                else
                {
                    retVal = 0;
                }

                command.Parameters.Clear();

                return retVal;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at GetPropertyValuesMaxIds = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        public int GetZeroSessionId(string managedObject)
        {
            OpenConnection();
            command.CommandText = spGetZeroSessionId;

            // <sTaskInfo_param>
            DbParameter taskInfoParam = provider.CreateParameter();
            taskInfoParam.ParameterName = "@sTaskInfo";
            taskInfoParam.DbType = DbType.String;
            taskInfoParam.Direction = ParameterDirection.Input;
            taskInfoParam.Value = managedObject;
            command.Parameters.Add(taskInfoParam);

            // <SessionId_param>
            DbParameter sessionIdParam = provider.CreateParameter();
            sessionIdParam.ParameterName = "@SessionId";
            sessionIdParam.DbType = DbType.Int32;
            sessionIdParam.Direction = ParameterDirection.Output;
            command.Parameters.Add(sessionIdParam);

            // Get output parameter from query
            command.ExecuteNonQuery();
            int retVal = 0;
            string sessionIdOut = command.Parameters["@SessionId"].Value.ToString();
            if (!string.IsNullOrEmpty(sessionIdOut))
            {
                retVal = Convert.ToInt32(sessionIdOut);
            }

            command.Parameters.Clear();

            return retVal;
        }

        public int GetZeroSessionId(string managedObject, int productCode)
        {
            OpenConnection();
            command.CommandText = spGetZeroSessionIdByProductCode;
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.Clear(); 
            
            // <sTaskInfo_param>
            DbParameter taskInfoParam = provider.CreateParameter();
            taskInfoParam.ParameterName = "@sTaskInfo";
            taskInfoParam.DbType = DbType.String;
            taskInfoParam.Direction = ParameterDirection.Input;
            taskInfoParam.Value = managedObject;
            command.Parameters.Add(taskInfoParam);

            DbParameter productCodeParam = provider.CreateParameter();
            productCodeParam.ParameterName = "@ProductCode";
            productCodeParam.DbType = DbType.Int32;
            productCodeParam.Direction = ParameterDirection.Input;
            productCodeParam.Value = productCode;
            command.Parameters.Add(productCodeParam);

            // <SessionId_param>
            DbParameter sessionIdParam = provider.CreateParameter();
            sessionIdParam.ParameterName = "@SessionId";
            sessionIdParam.DbType = DbType.Int32;
            sessionIdParam.Direction = ParameterDirection.Output;
            command.Parameters.Add(sessionIdParam);

            // Get output parameter from query
            command.ExecuteNonQuery();
            int retVal = 0;
            string sessionIdOut = command.Parameters["@SessionId"].Value.ToString();
            if (!string.IsNullOrEmpty(sessionIdOut))
            {
                retVal = Convert.ToInt32(sessionIdOut);
            }

            command.Parameters.Clear();

            return retVal;
        }

        // Deletes members of lists (propName = "Members of")
        // as soon as replaces them
        public void DeleteMembersOfLists(int sessionId, string propName, string memberName)
        {
            // Sends the session id, the property name and the member name. Which rows are removed
            // is decided by the procedure. Errors are traced and rethrown.
            try
            {
                OpenConnection();
                command.CommandText = spDeleteMembersOfLists;
                command.CommandType = CommandType.StoredProcedure;

                // <SessionId_param>
                DbParameter sessionIdParam = provider.CreateParameter();
                sessionIdParam.ParameterName = "@SessionId";
                sessionIdParam.DbType = DbType.Int32;
                sessionIdParam.Direction = ParameterDirection.Input;
                sessionIdParam.Value = sessionId;
                command.Parameters.Add(sessionIdParam);

                DbParameter PropNameParam = provider.CreateParameter();
                PropNameParam.ParameterName = "@PropName";
                PropNameParam.DbType = DbType.String;
                PropNameParam.Direction = ParameterDirection.Input;
                PropNameParam.Value = propName;
                command.Parameters.Add(PropNameParam);

                DbParameter memberNameParam = provider.CreateParameter();
                memberNameParam.ParameterName = "@sMemberName";
                memberNameParam.DbType = DbType.String;
                memberNameParam.Direction = ParameterDirection.Input;
                memberNameParam.Value = memberName;
                command.Parameters.Add(memberNameParam);

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at DeleteMembersOfLists = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }
        // SafeAddObjectReturnId
        public int SafeAddObjectReturnId(int session, int objectId, IConfRepObject newObject)
        {
            // Adds an object with an id chosen by the caller. objectId travels as @ObjectsMaxIds,
            // the same name GetObjectsMaxIds reads as its output. The procedure returns an id
            // through @Id, and NULL becomes 0. Errors are traced and rethrown.
            try
            {
                OpenConnection();
                // Logged before the call so that a failure can be matched in the trace to this
                // object's name and GUID.
                System.Diagnostics.Trace.TraceInformation("Adding object [{0}] with guid=[{1}]...",
                    newObject.ObjectName, newObject.ObjectGUID);
                command.CommandText = spSafeAddObjectReturnId;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@SessionId";
                taskInfoParam.DbType = DbType.Int32;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = session;
                command.Parameters.Add(taskInfoParam);

                DbParameter objectIdParam = provider.CreateParameter();
                objectIdParam.ParameterName = "@ObjectsMaxIds";
                objectIdParam.DbType = DbType.Int32;
                objectIdParam.Direction = ParameterDirection.Input;
                objectIdParam.Value = objectId;
                command.Parameters.Add(objectIdParam);

                DbParameter guidParam = provider.CreateParameter();
                guidParam.ParameterName = "@ObjectGuid";
                guidParam.DbType = DbType.String;
                guidParam.Direction = ParameterDirection.Input;
                guidParam.Value = newObject.ObjectGUID;
                command.Parameters.Add(guidParam);
                
                DbParameter objectTypeParam = provider.CreateParameter();
                objectTypeParam.ParameterName = "@sObjectType";
                objectTypeParam.DbType = DbType.String;
                objectTypeParam.Direction = ParameterDirection.Input;
                objectTypeParam.Value = newObject.ObjectType;
                command.Parameters.Add(objectTypeParam);
                
                DbParameter objectNameParam = provider.CreateParameter();
                objectNameParam.ParameterName = "@sObjectName";
                objectNameParam.DbType = DbType.String;
                objectNameParam.Direction = ParameterDirection.Input;
                objectNameParam.Value = newObject.ObjectName;
                command.Parameters.Add(objectNameParam);

                DbParameter objectPathParam = provider.CreateParameter();
                objectPathParam.ParameterName = "@sContainer";
                objectPathParam.DbType = DbType.String;
                objectPathParam.Direction = ParameterDirection.Input;
                objectPathParam.Value = newObject.ObjectPath;
                command.Parameters.Add(objectPathParam);

                DbParameter pathParam = provider.CreateParameter();
                pathParam.ParameterName = "@ObjectAllPath";
                pathParam.DbType = DbType.String;
                pathParam.Direction = ParameterDirection.Input;
                pathParam.Value = newObject.ObjectPath;
                command.Parameters.Add(pathParam);

                DbParameter outputParam = provider.CreateParameter();
                outputParam.ParameterName = "@Id";
                outputParam.DbType = DbType.Int32;
                outputParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(outputParam);

                command.ExecuteNonQuery();
                int retVal = 0;
                string outputValueStr = command.Parameters["@Id"].Value.ToString();
                if (!string.IsNullOrEmpty(outputValueStr))
                {
                    retVal = Convert.ToInt32(outputValueStr);
                }

                command.Parameters.Clear();

                return retVal;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at SafeAddObjectReturnId = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        // AddUpdateSinglePropertyValue
        public void AddUpdateSinglePropertyValue(int session, int propValueId, IConfRepPropertyValue newObject)
        {
            // Adds or updates a single-valued property for an object found by its GUID within a
            // numeric session. propValueId is sent as @ObjectPropertiesMaxIds, and the friendly
            // name as @sFriendlyName rather than @sPropertyName. Errors are traced and rethrown.
            try
            {
                OpenConnection();

                OpenConnection();
                command.CommandText = spAddUpdateSinglePropertyValue;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter taskInfoParam = provider.CreateParameter();
                taskInfoParam.ParameterName = "@SessionId";
                taskInfoParam.DbType = DbType.Int32;
                taskInfoParam.Direction = ParameterDirection.Input;
                taskInfoParam.Value = session;
                command.Parameters.Add(taskInfoParam);

                DbParameter guidParam = provider.CreateParameter();
                guidParam.ParameterName = "@ObjectGuid";
                guidParam.DbType = DbType.String;
                guidParam.Direction = ParameterDirection.Input;
                guidParam.Value = newObject.ObjectGUID;
                command.Parameters.Add(guidParam);

                DbParameter propertyValueIdParam = provider.CreateParameter();
                propertyValueIdParam.ParameterName = "@ObjectPropertiesMaxIds";
                propertyValueIdParam.DbType = DbType.Int32;
                propertyValueIdParam.Direction = ParameterDirection.Input;
                propertyValueIdParam.Value = propValueId;
                command.Parameters.Add(propertyValueIdParam);

                DbParameter originalPropertyNameParam = provider.CreateParameter();
                originalPropertyNameParam.ParameterName = "@sOriginalName";
                originalPropertyNameParam.DbType = DbType.String;
                originalPropertyNameParam.Direction = ParameterDirection.Input;
                originalPropertyNameParam.Value = newObject.ObjectProperty.ObjectOriginalPropertyName;
                command.Parameters.Add(originalPropertyNameParam);

                DbParameter propertyNameParam = provider.CreateParameter();
                propertyNameParam.ParameterName = "@sFriendlyName";
                propertyNameParam.DbType = DbType.String;
                propertyNameParam.Direction = ParameterDirection.Input;
                propertyNameParam.Value = newObject.ObjectProperty.ObjectPropertyName;
                command.Parameters.Add(propertyNameParam);

                DbParameter propertyValueParam = provider.CreateParameter();
                propertyValueParam.ParameterName = "@sPropertyValue";
                propertyValueParam.DbType = DbType.String;
                propertyValueParam.Direction = ParameterDirection.Input;
                propertyValueParam.Value = newObject.Value;
                command.Parameters.Add(propertyValueParam);

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at AddUpdateSinglePropertyValue = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }
        // RemoveMultiPropertyValues
        public void RemoveMultiPropertyValues(int session, IConfRepPropertyValue newObject,
                    out int objectId, out int propertyId)
        {
            // Removes the values of a multi-valued property, identified by object GUID and
            // original property name. It returns the ids the procedure reports for the object and
            // the property through two out parameters. NULL outputs become -1 here, unlike the 0
            // used by the ReturnId methods.
            try
            {
                OpenConnection();

                command.CommandText = spRemoveMultiPropertyValues;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter sessionIdParam = provider.CreateParameter();
                sessionIdParam.ParameterName = "@SessionId";
                sessionIdParam.DbType = DbType.Int32;
                sessionIdParam.Direction = ParameterDirection.Input;
                sessionIdParam.Value = session;
                command.Parameters.Add(sessionIdParam);

                DbParameter guidParam = provider.CreateParameter();
                guidParam.ParameterName = "@ObjectGuid";
                guidParam.DbType = DbType.String;
                guidParam.Direction = ParameterDirection.Input;
                guidParam.Value = newObject.ObjectGUID;
                command.Parameters.Add(guidParam);

                DbParameter propertyNameParam = provider.CreateParameter();
                propertyNameParam.ParameterName = "@sOriginalName";
                propertyNameParam.DbType = DbType.String;
                propertyNameParam.Direction = ParameterDirection.Input;
                propertyNameParam.Value = newObject.ObjectProperty.ObjectOriginalPropertyName;
                command.Parameters.Add(propertyNameParam);

                DbParameter ObjectIdParam = provider.CreateParameter();
                ObjectIdParam.ParameterName = "@ObjectsMaxIds";
                ObjectIdParam.DbType = DbType.Int32;
                ObjectIdParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(ObjectIdParam);

                DbParameter PropertyIdParam = provider.CreateParameter();
                PropertyIdParam.ParameterName = "@PropertyId";
                PropertyIdParam.DbType = DbType.Int32;
                PropertyIdParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(PropertyIdParam);

                command.ExecuteNonQuery();
                // Example: outputs of 17 and NULL give objectId 17 and propertyId -1. If the call
                // throws, neither out value is assigned, because the catch rethrows.
                string retVal = command.Parameters["@ObjectsMaxIds"].Value.ToString();
                if (!string.IsNullOrEmpty(retVal))
                {
                    objectId = Convert.ToInt32(retVal);
                }
                else
                {
                    objectId = -1;
                }
                retVal = command.Parameters["@PropertyId"].Value.ToString();
                if (!string.IsNullOrEmpty(retVal))
                {
                    propertyId = Convert.ToInt32(retVal);
                }
                else
                {
                    propertyId = -1;
                }

                command.Parameters.Clear();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at RemoveMultiPropertyValues = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        // AddMultiPropertyValue
        public void AddMultiPropertyValue(int sessionId, int objectId, int propertyId,
                                          int propValueId, int multiId, string original,
                                          string friendly, string value)
        {
            // Adds one value of a multi-valued property. objectId and propertyId use the names of
            // RemoveMultiPropertyValues's outputs, @ObjectsMaxIds and @PropertyId. propValueId
            // uses GetPropertyValuesMaxIds's output name, and multiId goes in as @PropertyValueId.
            // Errors are traced and rethrown.
            try
            {
                OpenConnection();

                command.CommandText = spAddMultiPropertyValue;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter sessionIdParam = provider.CreateParameter();
                sessionIdParam.ParameterName = "@SessionId";
                sessionIdParam.DbType = DbType.Int32;
                sessionIdParam.Direction = ParameterDirection.Input;
                sessionIdParam.Value = sessionId;
                command.Parameters.Add(sessionIdParam);

                DbParameter objectIdParam = provider.CreateParameter();
                objectIdParam.ParameterName = "@ObjectsMaxIds";
                objectIdParam.DbType = DbType.Int32;
                objectIdParam.Direction = ParameterDirection.Input;
                objectIdParam.Value = objectId;
                command.Parameters.Add(objectIdParam);
                
                DbParameter propertyIdParam = provider.CreateParameter();
                propertyIdParam.ParameterName = "@PropertyId";
                propertyIdParam.DbType = DbType.Int32;
                propertyIdParam.Direction = ParameterDirection.Input;
                propertyIdParam.Value = propertyId;
                command.Parameters.Add(propertyIdParam);
                
                DbParameter propertyValueIdParam = provider.CreateParameter();
                propertyValueIdParam.ParameterName = "@PropertyValueMaxIds";
                propertyValueIdParam.DbType = DbType.Int32;
                propertyValueIdParam.Direction = ParameterDirection.Input;
                propertyValueIdParam.Value = propValueId;
                command.Parameters.Add(propertyValueIdParam);
                
                DbParameter valueIndexParam = provider.CreateParameter();
                valueIndexParam.ParameterName = "@PropertyValueId";
                valueIndexParam.DbType = DbType.Int32;
                valueIndexParam.Direction = ParameterDirection.Input;
                valueIndexParam.Value = multiId;
                command.Parameters.Add(valueIndexParam);

                DbParameter originalPropertyNameParam = provider.CreateParameter();
                originalPropertyNameParam.ParameterName = "@sOriginalName";
                originalPropertyNameParam.DbType = DbType.String;
                originalPropertyNameParam.Direction = ParameterDirection.Input;
                originalPropertyNameParam.Value = original;
                command.Parameters.Add(originalPropertyNameParam);

                DbParameter propertyFriendlyNameParam = provider.CreateParameter();
                propertyFriendlyNameParam.ParameterName = "@sFriendlyName";
                propertyFriendlyNameParam.DbType = DbType.String;
                propertyFriendlyNameParam.Direction = ParameterDirection.Input;
                propertyFriendlyNameParam.Value = friendly;
                command.Parameters.Add(propertyFriendlyNameParam);

                DbParameter propertyValueParam = provider.CreateParameter();
                propertyValueParam.ParameterName = "@sPropertyValue";
                propertyValueParam.DbType = DbType.String;
                propertyValueParam.Direction = ParameterDirection.Input;
                propertyValueParam.Value = value;
                command.Parameters.Add(propertyValueParam);

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at AddMultiPropertyValue = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        // AddSecurityNameReturnId
        public int AddSecurityNameReturnId(string name, string sid, int type)
        {
            // Registers a security name with its SID text and integer type. It returns the
            // @ObjectSecurityNameId output, or 0 when NULL. Errors are traced and rethrown.
            try
            {
                OpenConnection();
                command.CommandText = spAddSecurityNameReturnId;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter nameParam = provider.CreateParameter();
                nameParam.ParameterName = "@sObjectName";
                nameParam.DbType = DbType.String;
                nameParam.Direction = ParameterDirection.Input;
                // A null or empty name is turned into string.Empty, so the procedure never
                // receives a null name. The sid is sent unchanged.
                nameParam.Value = string.IsNullOrEmpty(name) == false ? name : string.Empty;
                command.Parameters.Add(nameParam);

                DbParameter guidParam = provider.CreateParameter();
                guidParam.ParameterName = "@sGuid";
                guidParam.DbType = DbType.String;
                guidParam.Direction = ParameterDirection.Input;
                guidParam.Value = sid;
                command.Parameters.Add(guidParam);

                DbParameter typeParam = provider.CreateParameter();
                typeParam.ParameterName = "@ObjectSecurityType";
                typeParam.DbType = DbType.Int32;
                typeParam.Direction = ParameterDirection.Input;
                typeParam.Value = type;
                command.Parameters.Add(typeParam);

                DbParameter outputParam = provider.CreateParameter();
                outputParam.ParameterName = "@ObjectSecurityNameId";
                outputParam.DbType = DbType.Int32;
                outputParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(outputParam);

                command.ExecuteNonQuery();
                int retVal = 0;
                string outputValueStr = command.Parameters["@ObjectSecurityNameId"].Value.ToString();
                if (!string.IsNullOrEmpty(outputValueStr))
                {
                    retVal = Convert.ToInt32(outputValueStr);
                }

                command.Parameters.Clear();

                return retVal;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at AddSecurityNameReturnId = > {0}", new object[] { exc.ToString() });
                throw;
            }
        }

        /// <summary>
        /// Init bulk operation
        /// </summary>
        public void InitBulkOperation()
        {
            // Runs BulkInit on the shared connection without adding parameters. Errors are traced
            // and swallowed, so the caller proceeds even if the procedure did not run.
            try
            {
                OpenConnection();
                command.CommandText = spInitBulkOperation;
                command.CommandType = CommandType.StoredProcedure;
                command.ExecuteNonQuery();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at InitBulkOperation = > {0}", new object[] { exc.ToString() });
            }
        }

        /// <summary>
        /// End bulk operation
        /// </summary>
        public void EndBulkOperation()
        {
            // Runs BulkEnd in the same way, without parameters of its own. Errors are traced and
            // swallowed.
            try
            {
                OpenConnection();
                command.CommandText = spEndBulkOperation;
                command.CommandType = CommandType.StoredProcedure;
                command.ExecuteNonQuery();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at EndBulkOperation = > {0}", new object[] { exc.ToString() });
            }
        }

        // Base ACL operations

        private void ExecuteQuery(string queryText)
        {
            // Shared helper for the scratch-table methods. It runs the given SQL text on the
            // shared command as CommandType.Text. Each caller wraps it in try/catch and traces
            // failures instead of rethrowing them.
            bool bOpened = OpenConnection();
            command.CommandText = queryText;
            command.CommandType = CommandType.Text;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Drops a table by name. The name is inserted into the statement exactly as given, so a
        /// name that needs quoting must already arrive bracketed. A failure, for example a missing
        /// table, is traced and swallowed.
        /// </summary>
        public void DropTempTable(string tableName)
        {
            try
            {
                string queryText = String.Format("DROP TABLE {0}", new object[] { tableName });
                if (String.IsNullOrEmpty(queryText))
                    return;
                ExecuteQuery(queryText);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at DropTempTable = > {0}", new object[] { exc.ToString() });
            }
        }

        /// <summary>
        /// Creates the ACL scratch table laid out by spTempTableCreate, with the name wrapped as
        /// [dbo].[name], so the name must not contain ]. A failure, such as the table already
        /// existing, is traced and swallowed.
        /// </summary>
        public void CreateTableBaseACL(string tableName)
        {
            try
            {
                string queryText = spTempTableCreate(tableName);
                if (String.IsNullOrEmpty(queryText))
                    return;
                ExecuteQuery(queryText);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at CreateTableBaseACL = > {0}", new object[] { exc.ToString() });
            }
        }
        
        /// <summary>
        /// Creates the smaller remove-objects scratch table, holding only ID and nGUIDInd, under
        /// [dbo]. Failures are traced and swallowed.
        /// </summary>
        public void CreateTableRemoveObjects(string tableName)
        {
            try
            {
                string queryText = spTempTableRemoveObjectsCreate(tableName);
                if (String.IsNullOrEmpty(queryText))
                    return;
                ExecuteQuery(queryText);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at CreateTableBaseACL = > {0}", new object[] { exc.ToString() });
            }
        }

        /// <summary>
        /// Deletes rows from the named scratch table whose nGUIDInd points at an ObjectGUIDTable
        /// row belonging to a different session. sessionID is inserted as its decimal text, and
        /// failures are traced and swallowed.
        /// </summary>
        public void BulkRemoveObjects(string tableName, int sessionID)
        {
            try
            {
                string queryText = spDeleteObjectsMacroFromTemp(tableName, sessionID.ToString());
                if (String.IsNullOrEmpty(queryText))
                    return;
                ExecuteQuery(queryText);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at BulkRemoveObjects = > {0}", new object[] { exc.ToString() });
            }
        }

        // AddObjectComputerReturnId
        public int AddObjectComputerReturnId(string computerName)
        {
            // Registers a computer name and returns its id from the @Id output, or 0 when NULL.
            // Errors are traced and rethrown.
            try
            {
                OpenConnection();

                command.CommandText = spAddObjectComputerReturnId;
                command.CommandType = CommandType.StoredProcedure;

                DbParameter computerNameParam = provider.CreateParameter();
                computerNameParam.ParameterName = "@sObjectName";
                computerNameParam.DbType = DbType.String;
                computerNameParam.Direction = ParameterDirection.Input;
                computerNameParam.Value = computerName;
                command.Parameters.Add(computerNameParam);

                DbParameter computerIdParam = provider.CreateParameter();
                computerIdParam.ParameterName = "@Id";
                computerIdParam.DbType = DbType.Int32;
                computerIdParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(computerIdParam);

                command.ExecuteNonQuery();
                int retVal = 0;
                string outputValueStr = command.Parameters["@Id"].Value.ToString();
                if (!string.IsNullOrEmpty(outputValueStr))
                {
                    retVal = Convert.ToInt32(outputValueStr);
                }

                command.Parameters.Clear();

                return retVal;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at AddObjectComputerReturnId = > {0}", new object[] { exc.ToString() });
                throw;
            }

        }

        // ReadConfObjectTypes
        public DataTable ReadConfObjectTypes()
        {
            // Reads every row and column of the object-type table into a new DataTable through a
            // data adapter. It returns null after tracing any failure, so callers must check for
            // null rather than catch. OpenConnection is not called: Fill opens a closed connection
            // itself and closes it afterwards, and leaves an already open one open.
            DataTable t = null;
            try
            {
                DbDataAdapter adapter = provider.CreateDataAdapter();

                command.CommandType = CommandType.Text;
                command.CommandText = spReadConfObjectTypesNoLimit();
                adapter.SelectCommand = command;
                DataTable tRet = new DataTable();
                t = tRet;

                adapter.Fill(t);
                return t;
            }
            catch(Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at ReadConfObjectTypes = > {0}", new object[] { exc.ToString() });
                t = null;
            }

            return t;
        }

        // ReadConfObjectProperties
        public DataTable ReadConfObjectProperties()
        {
            // Returns every property value joined to its GUID row, with the columns ID, Value,
            // OriginalName, SessionID, Guid and MembersGuid. The inner join drops properties whose
            // nGUID has no matching ObjectGUIDTable row. Returns null on failure, with the
            // connection handled by Fill as in ReadConfObjectTypes.
            DataTable t = null;
            Dictionary <string, string> properties =
                    new Dictionary<string, string>();

            try
            {
                DbDataAdapter adapter = provider.CreateDataAdapter();

                command.CommandType = CommandType.Text;
                command.CommandText = spReadConfObjectPropertiesNoLimit();
                adapter.SelectCommand = command;
                DataTable tRet = new DataTable();
                t = tRet;

                adapter.Fill(t);
                return t;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at ReadConfObjectProperties = > {0}", new object[] { exc.ToString() });
                t = null;
            }

            return t;
        }

        // ReadConfObjectSecurityNames
        public DataTable ReadConfObjectSecurityNames()
        {
            // Returns security names with the columns ID, Type, Name and SID. Only names whose
            // ngObjectGUID matches an ObjectGUIDTable ncguid are kept. Returns null on failure.
            DataTable t = null;
            try
            {
                DbDataAdapter adapter = provider.CreateDataAdapter();

                command.CommandType = CommandType.Text;
                command.CommandText = spReadConfObjectSecurityNamesNoLimit();
                adapter.SelectCommand = command;
                DataTable tRet = new DataTable();
                t = tRet;

                adapter.Fill(t);
                return t;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at ReadConfObjectSecurityNames = > {0}", new object[] { exc.ToString() });
                t = null;
            }

            return t;
        }

        // ReadConfSecurityTempBaseACL
        public DataTable ReadConfSecurityTempBaseACL(string tableName, string sessionID)
        {
            // Reads one session's rows from a scratch table named by the caller. The left join
            // adds sGuid as TrusteeSID, so rows with no matching ObjectGUIDTable entry still
            // appear with a null SID. Returns null on failure.
            DataTable t = null;
            try
            {
                DbDataAdapter adapter = provider.CreateDataAdapter();
                
                command.CommandType = CommandType.Text;
                command.CommandText = spReadConfSecurityTempBaseACLNoLimit(tableName);
                command.Parameters.Clear();
                DbParameter sessionIdParam = provider.CreateParameter();
                sessionIdParam.ParameterName = "@SessionId";
                sessionIdParam.DbType = DbType.String;
                sessionIdParam.Direction = ParameterDirection.Input;
                // sessionID is bound as a string parameter, and null becomes DBNull. Under
                // standard SQL null comparison, no row then satisfies WHERE sessionID =
                // @SessionId, so the table comes back empty.
                sessionIdParam.Value = (object)sessionID ?? DBNull.Value;
                command.Parameters.Add(sessionIdParam);
                adapter.SelectCommand = command;
                DataTable tRet = new DataTable();
                t = tRet;

                adapter.Fill(t);
                // Cleared after a successful fill so that the bound @SessionId is not sent with
                // the next command on this instance. On failure, the catch returns null without
                // clearing.
                command.Parameters.Clear();
                return t;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at ReadConfSecurityTempBaseACL = > {0}", new object[] { exc.ToString() });
                t = null;
            }

            return t;
        }

        // ReadConfObjectComputerNames
        public DataTable ReadConfObjectComputerNames()
        {
            // Returns computer names with the columns ID, ObjectName, SessionId and guid from
            // ObjectComputerName. Returns null on failure.
            DataTable t = null;
            try
            {
                DbDataAdapter adapter = provider.CreateDataAdapter();

                command.CommandType = CommandType.Text;
                command.CommandText = spReadConfObjectComputerNamesNoLimit();
                adapter.SelectCommand = command;
                DataTable tRet = new DataTable();
                t = tRet;

                adapter.Fill(t);
                return t;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error at ReadConfObjectComputerNames = > {0}", new object[] { exc.ToString() });
                t = null;
            }

            return t;
        }

        #region Command Text

        /// <summary>
        /// Template for UpdateDoubledProperty, returned by ResourceLoader.ResolveString for its
        /// numeric key. Its placeholders are filled by String.Format in that method.
        /// </summary>
        private string spUpdateDoubledPropertyNoSessionId()
        {
            return ResourceLoader.ResolveString(520461236);
        }

        /// <summary>
        /// The spaces padded into the fragments only separate tokens once they are joined. There is
        /// no WHERE clause, so every property row of every session is read.
        /// </summary>
        private string spReadConfObjectPropertiesNoLimit()
        {
            return
                    "SELECT" +
                    "    ObjectPropertyUnified.nID as [ID]," +
                    "    sValue as [Value]," +
                    "    sOriginalName as [OriginalName]," +
                    "    SessionId as [SessionID]," +
                    "    ObjectGuidTable.nGuid as [Guid]," +
                    "    ObjectGuidTable.nMembersGuid as [MembersGuid]" +
                    "      FROM ObjectPropertyUnified                    " +
                    "      INNER JOIN ObjectGUIDTable ON (ObjectPropertyUnified.nGUID = ObjectGUIDTable.nGuid)                    ";
        }

        /// <summary>
        /// Selects every column without a filter, so the DataTable's columns follow whatever the
        /// table defines.
        /// </summary>
        private string spReadConfObjectTypesNoLimit()
        {
            return
                  "SELECT * FROM ObjectTypeTable                   ";
        }

        /// <summary>
        /// The aliases ID, Type, Name and SID become the DataTable column names that callers of
        /// ReadConfObjectSecurityNames index by.
        /// </summary>
        private string spReadConfObjectSecurityNamesNoLimit()
        {
            return
                    "SELECT nID as [ID], nObjectType as [Type], sObjectName as [Name], sGuid as [SID] FROM ObjectSecurityName                    " +
                    "   INNER JOIN ObjectGUIDTable ON ObjectGUIDTable.ncguid = ObjectSecurityName.ngObjectGUID        ";
        }

        private string spReadConfSecurityTempBaseACLNoLimit(string tableName)
        {
            return
                    "SELECT " +
                    "    sMacro AS [Macro], nGUIDInd AS [GuidInd], MembersGuid AS [MemberGuid], sGuid AS [TrusteeSID]" +
                    "    FROM " + tableName + " t" +
                    "    LEFT JOIN ObjectGUIDTable o" +
                    "    ON t.nGUIDInd = o.nGuid " +
                    "    WHERE sessionID = @SessionId";
        }

        /// <summary>
        /// There is no WHERE clause, so every computer-name row of every session is returned, with
        /// ngObjectGUID aliased as guid.
        /// </summary>
        private string spReadConfObjectComputerNamesNoLimit()
        {
            return
                    "SELECT " +
                    "ID, " +
                    "sObjectName AS [ObjectName], " +
                    "SessionId, " +
                    "ngObjectGUID AS [guid] " +
                    "FROM " +
                    "ObjectComputerName  ";
        }
        #endregion

        #region Service methods
        /// <summary>
        /// Builds the DELETE for BulkRemoveObjects, with e as the table name and m as the session
        /// text. Example: e = Temp1 and m = 7 give DELETE FROM Temp1 WHERE nGUIDInd in (SELECT
        /// nGuid FROM ObjectGUIDTable WHERE SessionId &lt;&gt; 7). A row whose nGUIDInd matches no
        /// ObjectGUIDTable row is kept.
        /// </summary>
        private string spDeleteObjectsMacroFromTemp(string e, string m)
        {
            string s = "DELETE FROM " + e + " WHERE nGUIDInd in (SELECT nGuid FROM ObjectGUIDTable WHERE SessionId <> " + m + ")";
            return s;
        }

        /// <summary>
        /// Scratch table with an identity ID that starts at 1 and steps by 1, plus a required
        /// nGUIDInd, placed in the PRIMARY filegroup. The name is wrapped in brackets, so it may
        /// contain spaces but not ].
        /// </summary>
        private string spTempTableRemoveObjectsCreate(string e)
        {
            string s = "CREATE TABLE [dbo].[" + e + "] ([ID] [int] IDENTITY (1, 1) NOT NULL,[nGUIDInd] [int] NOT NULL) ON [PRIMARY]";
            return s;
        }

        /// <summary>
        /// Same shape plus sMacro, up to 256 Unicode characters, and SessionId. All columns are NOT
        /// NULL, so every inserted row must supply an index, a macro and a session.
        /// </summary>
        private string spTempTableCreate(string e)
        {
            string s = "CREATE TABLE [dbo].[" + e + "] ([ID] [int] IDENTITY (1, 1) NOT NULL,[nGUIDInd] [int] NOT NULL,[sMacro] [nvarchar] (256) NOT NULL,[SessionId] [int] NOT NULL) ON [PRIMARY]";
            return s;
        }

        private string ConvertToString(DateTime time)
        {
            return time.ToString();
        }
        #endregion
    }
}

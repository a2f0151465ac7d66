/*
 * Builds the SQL commands that the snapshot code uses to read server, SQL Agent and per-database
 * catalog data, but does not run them. Each public method passes its query text to getCommand.
 * That wraps the text in a SqlCommandEx bound to the shared connection pool, the task's
 * deadlock-retry settings, the cancellation token and a 600-second timeout, and the method then
 * adds any parameters. Database names are put into the text as bracketed identifiers after
 * EscapeIdentifier doubles their closing brackets; other values are passed as parameters. Callers
 * own each returned command and must execute and dispose it, as RoleDetailProvider does with using
 * blocks.
 */
using System;
using System.Data;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Common;
using System.Data.SqlClient;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

/// <summary>
/// Keeps no per-query state, so every call returns a new, independent command.
/// </summary>
internal sealed class SqlCommandRepository : ICommandRepository
{
    /// <summary>
    /// The connection source given to every command; the constructor null-checks this argument
    /// only.
    /// </summary>
    private readonly ISqlConnectionPool _pool;
    /// <summary>
    /// getCommand reads this on every call for the deadlock retry count and timeout, so its
    /// ConnectionConfiguration must be available before any query method is called.
    /// </summary>
    private readonly TaskInfo _taskInfo;
    /// <summary>
    /// Every command this instance creates gets this same token.
    /// </summary>
    private readonly CancellationToken _cancellationToken;

    public SqlCommandRepository(ISqlConnectionPool connectionManager, TaskInfo taskInfo, CancellationToken cancellationToken)
    {
        // A null taskInfo passes this check and only fails later, when getCommand reads its
        // configuration.
        if (connectionManager == null)
            throw new ArgumentNullException(nameof(connectionManager));

        _pool = connectionManager;
        _taskInfo = taskInfo;
        _cancellationToken = cancellationToken;
    }

    /// <summary>
    /// Returns the name of every database on the instance.
    /// </summary>
    public IDbCommand GetDatabases()
    {
        return getCommand("SELECT NAME FROM SYS.DATABASES");
    }

    public IDbCommand GetRoles()
    {
        // Keeps only server principals of type R with IS_FIXED_ROLE = 0, i.e. user-defined server
        // roles; fixed server roles are left out.
        return getCommand("select * from sys.server_principals WHERE IS_FIXED_ROLE = 0 AND TYPE = 'R'");
    }

    public IDbCommand GetServers()
    {
        return getCommand("select * from sys.servers");
    }

    public IDbCommand GetServersConfguration()
    {
        return getCommand("select * from sys.configurations"); 
    }

    public IDbCommand GetSQLAgentJobs()
    {
        // The Agent tables live in msdb, so these queries name it explicitly and do not depend on
        // the connection's current database.
        return getCommand("SELECT * FROM MSDB.DBO.SYSJOBS");
    }

    public IDbCommand GetSQLAgentJobsSchedules()
    {
        return getCommand("SELECT J.JOB_ID, S.* FROM MSDB.DBO.SYSJOBS J, MSDB.DBO.SYSSCHEDULES S WHERE S.SCHEDULE_ID = J.SCHEDULE_ID");
    }

    public IDbCommand GetSQLAgentJobSteps()
    {
        // Each step row comes back with its job's id in front of the step columns.
        return getCommand("SELECT j.job_id, s.* FROM MSDB.DBO.SYSJOBSTEPS S, MSDB.DBO.SYSJOBS J WHERE J.JOB_ID = S.JOB_ID");
    }

    public IDbCommand GetServerCollation()
    {
        var result = getCommand("sp_helpsort");
        // Sets the command type to stored procedure, so the text is run as the procedure name with
        // no EXEC wrapper.
        result.CommandType = CommandType.StoredProcedure;
        return result;
    }

    public IDbCommand GetServerStatus(string definition)
    {

        var result = getCommand("sp_licenseaudit");

        result.CommandType = CommandType.StoredProcedure;

        // AddWithValue infers the SQL type from the .NET string value.
        result.Parameters.AddWithValue("@LicenseKey", definition); 

        return result;
    }

    public IDbCommand GetLogins()
    {
        // Unlike GetRoles, this has no filter, so roles of every kind come back together with
        // logins.
        return getCommand("select * from sys.server_principals");
    }

    public IDbCommand GetCredentials()
    {
        return getCommand("select * from sys.credentials");
    }

    public IDbCommand GetAllPrimaryKeys(string databaseName)
    {
        // The per-database queries share this pattern: the escaped name goes inside [ ] as the
        // database part of a three-part name. One connection can then read any database's catalog
        // without changing its current database.
        databaseName = EscapeIdentifier(databaseName);
        string query = "select * from [" + databaseName + "].INFORMATION_SCHEMA.table_constraints where constraint_type = 'primary key'";
        return getCommand(query);
    }
    public IDbCommand GetAPPRoles(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        // Type A selects the database's application roles.
        string query = "select * from [" + databaseName + "].sys.database_principals where type = 'A'";
        return getCommand(query);
    }

    public IDbCommand GetColumns(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        // Renames the INFORMATION_SCHEMA column fields to the short names readers use, and
        // converts column_default to nvarchar(max) so it reads as text.
        string query = string.Format(@"
                        select  object_id, column_name as name, data_type as datatype, convert(nvarchar(max), column_default)  as defaultvalue,
                        character_maximum_length as maxlength, ordinal_position as position, is_nullable as isnullable   from [{0}].INFORMATION_SCHEMA.columns", databaseName);
        return getCommand(query);

    }

    public IDbCommand GetDBID(string databaseName)
    {
        var result = getCommand(@"select database_id from sys.databases where name = @name");

        // The name is compared as a value, not put into the text as an identifier, so it is bound
        // unescaped as @name.
        result.Parameters.AddWithValue("@name", databaseName);

        return result;
    }

    public IDbCommand GetDBRoles(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        // Type R with is_fixed_role = 0 keeps only user-defined database roles.
        string query = "select * from [" + databaseName + "].sys.database_principals where type = 'R' and is_fixed_role = 0 ";
        return getCommand(query);
    }

    public IDbCommand GetDBUsers(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        // S, U and G are SQL users, Windows users and Windows groups.
        string query = "select * from [" + databaseName + "].sys.database_principals WHERE TYPE in ('S','U','G') ";
        return getCommand(query);
    }

    public IDbCommand GetDBViewColumns(string databaseName)
    {
        // Keeps the raw name because @databaseName is compared with sys.databases.name as a value.
        // For example, a database called A]B is written in the text as [A]]B] but matched as A]B.
        var databaseNameValue = databaseName;
        databaseName = EscapeIdentifier(databaseName);
        string query = $@"
                        SELECT
                        v.[object_id] AS [view_id],
                        c.[column_id],
                        c.[name],
                        c.[is_nullable],
                        c.[is_computed],
                        IsNull(ObjS.name,SCHEMA_NAME(ObjT.Schema_Id)) AS ObjectSchemaName,
                        IsNull(ObjT.name, OBJECT_NAME(c.referenced_major_id)) AS ObjectTypeName,
                        ct.[column_id] AS [cspk_id],
                        ct.[type_table_object_id],
                        ct.[is_output],
                        kt.[unique_index_id] AS [SortOrderPrimaryKey],
                        kt.[is_descending_key] AS [IsDescendingKeyPrimaryKey],
                        h.definition AS [DefaultText],	
	                    d.name as Default_Name,
						cc.definition AS [ComputedText],
	                    TBLSCH.name as [schema],
                        MprS.Name AS MappingPrincipalSchema

                    FROM	[{databaseName}].sys.views V inner join [{databaseName}].sys.schemas TBLSCH on V.schema_id = TBLSCH.schema_id
                            left join  [{databaseName}].sys.principals MprS on MprS.principal_id = TBLSCH.principal_id
                            left join  sys.databases D on D.name = @databaseName
                            left join  sys.syspermissions PRM on PRM.id = db_id(D.name)
                            left join  sys.database_permissions DP on DP.grantee_principal_id = prm.grantee
                            INNER JOIN  [{databaseName}].sys.columns c WITH(NOLOCK) ON v.object_id = c.object_id
                            LEFT OUTER JOIN  [{databaseName}].sys.computed_columns AS cc WITH(NOLOCK) ON cc.[object_id] = c.[object_id] AND cc.[column_id] = c.[column_id]
                            LEFT OUTER JOIN  [{databaseName}].sys.check_constraints AS cch WITH(NOLOCK) ON cch.[parent_object_id] = c.[object_id] AND cch.[parent_column_id] = c.[column_id]
                            LEFT OUTER JOIN (
                                                SELECT KT.* FROM sys.index_columns KT
                                                LEFT OUTER JOIN sys.indexes AS PK WITH(NOLOCK) ON KT.[object_id] = PK.[object_id] WHERE PK.[is_primary_key] = 1
                                             ) KT ON v.[object_id] = KT.[object_id]
                                        AND KT.[column_id] = c.[column_id]
                            LEFT OUTER JOIN  [{databaseName}].sys.default_constraints AS d WITH(NOLOCK) ON d.[parent_object_id] = c.[object_id] AND d.[parent_column_id] = c.[column_id]
							 LEFT OUTER JOIN  [{databaseName}].sys.default_constraints AS h WITH(NOLOCK) ON h.[object_id] = c.[default_object_id]
                            LEFT OUTER JOIN  [{databaseName}].sys.types AS ObjT WITH(NOLOCK) ON ObjT.[user_type_id] = cch.[principal_id]
                            LEFT OUTER JOIN  [{databaseName}].sys.schemas AS ObjS WITH(NOLOCK) ON ObjS.[schema_id] = ObjT.[schema_id]
                        LEFT OUTER JOIN  [{databaseName}].sys.computed_columns AS hh WITH(NOLOCK) ON hh.[object_id] = c.[object_id] AND hh.[column_id] = c.[column_id]
                        LEFT OUTER JOIN  [{databaseName}].sys.check_constraints AS j WITH(NOLOCK) ON j.[parent_object_id] = c.[object_id]  AND j.[parent_column_id] = c.[column_id]
                            LEFT OUTER JOIN  [{databaseName}].sys.table_types AS ct WITH(NOLOCK) ON ct.[object_id] = v.[object_id]
        WHERE 1=1";

        var result = getCommand(query);
        // Binds the raw name kept above, not the escaped one, to match the D.name comparison.
        result.Parameters.AddWithValue("@databaseName", databaseNameValue);
        return result;
    }

    public IDbCommand GetDBViewIndex(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        // Lists the database's indexes ordered by name; rows with a NULL name, such as heaps, are
        // dropped.
        string query = $@"SELECT i.index_id, i.name, i.is_unique, i.type , TBLNSCH.name as [shemaname]
                              FROM  [{databaseName}].sys.indexes i with (nolock) inner join  [{databaseName}].sys.schemas TBLNSCH on i.schema_id = TBLNSCH.schema_id
                              where name is not null order by i.name";

        return getCommand(query);
    }

    public IDbCommand GetFunctions(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        // AF, FN, FS, FT, IF and TF are the object type codes for aggregate, scalar and
        // table-valued functions in SQL and CLR form. sys.all_objects also holds system-shipped
        // objects, so those functions come back as well.
        string query = $@"SELECT o.*, TBLSCH.name as [schema], MprS.Name AS MappingPrincipalSchema, p.name as [datatype]
                            FROM  [{databaseName}].sys.schemas as TBLSCH inner join  [{databaseName}].sys.all_objects o on  TBLSCH.schema_id = o.schema_id 
                                 left join  [{databaseName}].sys.principals as MprS on MprS.principal_id = TBLSCH.principal_id
                                  left join  [{databaseName}].sys.types p on o.type = p.name
                            WHERE 1=1 AND (o.type in ('AF', 'FN', 'FS', 'FT', 'IF', 'TF'))";

        return getCommand(query);
    }

    public IDbCommand GetSchemas(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        // hasrole is 1 whenever the schema has an owning principal id and 0 only when that id is
        // NULL. The left joins on the same principal id supply owner details under several
        // aliases.
        string query = $@"select  u.sid as schema_id, s.schema_id as schema_id2,s.name, u.principal_id as PrincipalId,u2.name as OwningPrincipal,
		                            u.principal_id, case when s.principal_id is NULL THEN 0 ELSE 1 END AS hasrole,
		                            case when u.principal_id=2 then 'dbo' else mpr.name end as MappingPrincipalSchema 

                                        from  [{databaseName}].sys.schemas s left join  [{databaseName}].sys.sysusers u on u.uid = s.principal_id
                                        left join  [{databaseName}].sys.sysusers u2 on u2.uid= s.principal_id
                                        left join  [{databaseName}].sys.principals p on p.principal_id = s.principal_id
                                        left join  [{databaseName}].sys.principals mpr on mpr.principal_id = s.principal_id ";
        return getCommand(query);
    }

    public IDbCommand GetStoredProcedures(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        // Type P limits the rows to SQL stored procedures, sorted by name.
        string query = $@"SELECT o.*, TBLSCH.name as [schema], MprS.Name AS MappingPrincipalSchema   
                         FROM  [{databaseName}].sys.objects as o inner join  [{databaseName}].sys.schemas TBLSCH on o.schema_id = TBLSCH.schema_id
                         left join  [{databaseName}].sys.principals MprS on MprS.principal_id = TBLSCH.principal_id
                         WHERE 1=1 ANd (o.type = 'P')
                         ORDER BY o.name ASC";

        return getCommand(query);
    }



    public IDbCommand GetTableCheckConstraints(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        string query = $@"SELECT c.*, TBLSCH.name as [schema], MprS.Name AS MappingPrincipalSchema, r.name as [columns] FROM [{databaseName}].sys.check_constraints AS c INNER JOIN sys.objects AS h WITH(NOLOCK) ON c.[object_id] = h.[object_id]
                                LEFT OUTER JOIN [{databaseName}].sys.principals AS MprS WITH(NOLOCK) ON MprS.[principal_id] = c.[principal_id]
                                LEFT OUTER JOIN [{databaseName}].sys.schemas AS TBLSCH WITH(NOLOCK) ON o.[schema_id] = TBLSCH.[schema_id] 
                                LEFT OUTER JOIN [{databaseName}].sys.columns AS r WITH(NOLOCK) ON r.[object_id] = c.[parent_object_id] AND r.[column_id] = c.[parent_column_id]  where c.type = 'C' ORDER BY c.name ASC";
        return getCommand(query);
    }

    public IDbCommand GetTableConstraints(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        // C, D, F, PK and UQ are check, default, foreign key, primary key and unique constraints.
        // Sorting type descending gives the order UQ, PK, F, D, C, with names ascending within
        // each type.
        String query = $@"SELECT o.*, TBLSCH.name as [schema], MprS.Name AS MappingPrincipalSchema FROM [{databaseName}].sys.objects AS o
                                INNER JOIN [{databaseName}].sys.schemas  AS TBLSCH WITH(NOLOCK) ON o.[schema_id] = TBLSCH.[schema_id]
                                LEFT OUTER JOIN [{databaseName}].sys.principals  AS MprS WITH(NOLOCK) ON MprS.[principal_id] = TBLSCH.[principal_id]
                                where o.type IN ('C', 'D', 'F', 'PK', 'UQ') ORDER BY o.type DESC, o.[name] ASC";
        return getCommand(query);
    }

    public IDbCommand GetTableIndexes(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        // With no name filter, unnamed index rows are included, and their NULL names sort first in
        // the ascending order.
        String query = $@"SELECT i.*, TBLNSCH.name as [schemaname], MprS.Name AS MappingPrincipalSchema
                                  FROM [{databaseName}].sys.indexes AS i WITH(NOLOCK)
                                        INNER JOIN [{databaseName}].sys.schemas TBLNSCH on i.schema_id = TBLNSCH.schema_id
                                        left join [{databaseName}].sys.principals  as MprS on MprS.principal_id = TBLNSCH.principal_id
                                  WHERE 1=1 ORDER BY i.[name] ASC";

        return getCommand(query);

    }

    public IDbCommand GetTableKeys(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        string query = $@"SELECT c.list_index as [index], TBLSCH.name as [schema], MprS.Name AS MappingPrincipalSchema,t.name as [tablename],c.* FROM  [{databaseName}].sys.tables as t
                  left join  [{databaseName}].sys.schemas AS TBLSCH WITH(NOLOCK) ON t.[schema_id] = TBLSCH.[schema_id]
                            left join  [{databaseName}].sys.principals as MprS on MprS.principal_id = TBLSCH.principal_id
                  INNER JOIN  (select column_id,index_column_id, key_ordinal, name, ROW_NUMBER() over(partition by object_id order by column_id) as list_index
                                from ([{databaseName}].sys.columns WITH(NOLOCK) where object_id in(select distinct object_id from [{databaseName}].sys.index_columns WITH(NOLOCK))) s) c on1=1
                                                    INNER JOIN [{databaseName}].sys.index_columns AS ik WITH(NOLOCK) ON ik.column_id = c.column_id and ik.index_column_id = c.index_column_id
                                                    INNER JOIN ( select index_id,object_id,is_included_column, index_column_id  from [{databaseName}].sys.index_columns) KT ON KT.[object_id] = c.[object_id] AND KT.[index_id] = c.[index_id]
                                                    INNER JOIN [{databaseName}].sys.indexes AS PK WITH(NOLOCK) ON PK.[object_id] = KT.[object_id] AND PK.[index_id] = KT.[index_id]
                WHERE 1=1";
        return getCommand(query);
    }

    public IDbCommand GetTables(string databaseName)
    {
        // Same split as GetDBViewColumns: the raw name goes into db_id(@databaseName) and the
        // escaped one into the bracketed identifiers.
        var databaseNameValue = databaseName;
        databaseName = EscapeIdentifier(databaseName);
        // owner and the four datetime and access columns are fixed NULLs, so they appear in each
        // row without data. Objects shipped with SQL Server and type S rows are excluded.
        string query = $@"select T.name, T.modify_date, T.create_date, NULL as owner,TBLSCH.name as [schema],
                                t.is_memory_optimized, 
                                createdatetime		= null,
			                    modifydatetime		= null,
			                    datacreated			= null,
			                    hasdbaccess			= null,
                                MprS.Name AS MappingPrincipalSchema

                              from  [{databaseName}].sys.tables T left join  [{databaseName}].sys.schemas TBLSCH on T.schema_id = TBLSCH.schema_id
                                left join  [{databaseName}].sys.principals MPRS on T.principal_id = MPRs.principal_id
                                left join  [{databaseName}].sys.principals MprS on MprS.principal_id = TBLSCH.principal_id
                                left join  [{databaseName}].sys.syspermissions PRM on PRM.id = db_id(@databaseName)
                                left join  [{databaseName}].sys.database_permissions DP on DP.grantee_principal_id = prm.grantee  Where t.is_ms_shipped = 0 AND t.type <> 'S'";
        var result = getCommand(query);
        result.Parameters.AddWithValue("@databaseName", databaseNameValue);
        return result;
    }

    public IDbCommand GetTableTriggers(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        // The inner join to sys.tables keeps only triggers whose parent is a table; database-level
        // triggers have no such parent and are not returned.
        string query = $@"SELECT TR.*, TBLSCH.name as [schema], MprS.Name AS MappingPrincipalSchema
FROM		[{databaseName}].sys.tables as x inner join  [{databaseName}].sys.triggers AS TR 
			 WITH(NOLOCK) ON TR.[parent_id] =  x.[object_id] inner join  [{databaseName}].sys.schemas TBLSCH on x.schema_id = TBLSCH.schema_id
			 left join  [{databaseName}].sys.principals MprS on MprS.principal_id = TBLSCH.principal_id
WHERE		1=1 
ORDER BY	TR.[name] ASC";
        return getCommand(query);
    }

    public IDbCommand GetView(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        // The left joins keep every view in the result even when its schema or principal row has
        // no match.
        string query = $@"SELECT V.*, TBLSCH.name as [schema], MPRS.name as [owner], MprS.Name AS MappingPrincipalSchema
                            
                            FROM  [{databaseName}].sys.views AS V
                                LEFT OUTER JOIN  [{databaseName}].sys.schemas TBLSCH ON V.[schema_id] = TBLSCH.[schema_id]
                                LEFT OUTER JOIN  [{databaseName}].sys.principals MprS ON MprS.[principal_id] = TBLSCH.[principal_id]
                                LEFT OUTER JOIN  [{databaseName}].sys.principals AS MPRS ON V.[principal_id] = MPRs.[principal_id]
                                
                            WHERE 1=1";
        return getCommand(query);
    }

    public IDbCommand GetDbInfo(string dbName)
    {
        // Escaping happens inside the interpolation, so dbName stays raw for the @name parameter.
        string query = $@"select * from [{EscapeIdentifier(dbName)}].[sys].database_files";
        var result = getCommand(query);
        result.CommandType = CommandType.StoredProcedure;
        result.Parameters.AddWithValue("@name", dbName);
        return result;
    }

    /// <summary>
    /// Same query text as GetDbInfo, but with no parameter.
    /// </summary>
    public IDbCommand GetDbSpaceUsed(string dbName)
    {
        dbName = EscapeIdentifier(dbName);
        string query = $@"select * from [{dbName}].[sys].database_files";
        var result = getCommand(query);
        result.CommandType = CommandType.StoredProcedure;
        return result;

    }

    /// <summary>
    /// Same query text as GetDbSpaceUsed.
    /// </summary>
    public IDbCommand GetDbFiles(string dbName)
    {
        dbName = EscapeIdentifier(dbName);
        string query = $@"select * from[{dbName}].[sys].database_files";
        var result = getCommand(query);
        result.CommandType = CommandType.StoredProcedure;
        return result;

    }

    public IDbCommand GetDbLastBackup(string dbName)
    {
        // The database name is only bound as @name here; it is never placed in the text.
        var result = getCommand("sp_msdb_LastBackup");
        result.Parameters.AddWithValue("@name", dbName);
        return result;
    }


    public IDbCommand GetDBViewIndexColumns(string databaseName)
    {
        databaseName = EscapeIdentifier(databaseName);
        // Joins each index to its columns, giving one row per index column with its key ordinal,
        // sort direction and whether it is only included.
        string query = $@"SELECT i.index_id, i.name, i.is_unique, i.type, c.column_id, c.key_ordinal, c.is_descending_key,
                                c.is_included_column,
                                TBLNSCH.name as [schemaname]
                              FROM  [{databaseName}].sys.indexes i with (nolock) inner join  [{databaseName}].sys.schemas TBLNSCH
                                on i.schema_id = TBLNSCH.schema_id inner join  [{databaseName}].sys.index_columns c with (nolock) on i.object_id = c.object_id and i.index_id = c.index_id
                              where name is not null order by i.name";
        return getCommand(query);
    }

    public IDbCommand GetSelectPermissions(string dbName, int dbId, string login)
    {
        dbName = EscapeIdentifier(dbName);
        // Class 3 in database_permissions marks schema-level permissions, so major_id is a schema
        // id. Rows are further limited to SELECT grants or denies held by the principal named
        // @login.
        string query = $@"
            select		S.name as SchemaName, S.schema_id as SchemaId, DP.permission_name as PermissionType, DP.state_desc as PermissionState, DP.grantee_principal_id
            from		[{dbName}].sys.[schemas] as S
                        inner join [{dbName}].sys.database_permissions DP on DP.major_id = S.schema_id and DP.class = 3
                        inner join [{dbName}].sys.database_principals TBLP on TBLP.principal_id = DP.grantee_principal_id
                        inner join sys.databases D on D.database_id = @dbId
            where		DP.permission_name = 'SELECT' and TBLP.name = @login";

        var result = getCommand(query);
        result.Parameters.AddWithValue("@dbId", dbId);
        result.Parameters.AddWithValue("@login", login);
        return result;
    }

    public IDbCommand GetSQLAgentSchedulesByJob(string jobId)
    {
        var result = getCommand("SELECT * FROM MSDB.DBO.SYSJOBSCHEDULES WHERE JOB_ID = @JOB_ID");
        // new Guid throws FormatException for text that is not a GUID and ArgumentNullException
        // for null, so the command already created is never returned. A valid value is bound as a
        // typed UniqueIdentifier.
        result.Parameters.Add(GetSqlParameter("@JOB_ID", SqlDbType.UniqueIdentifier, new Guid(jobId)));
        return result;
    }

    public IDbCommand GetTableIndexesColumns(string databaseName, string schema, string tableName, bool isFunc)
    {
        databaseName = EscapeIdentifier(databaseName);
        // quotename builds the two-part name on the server: schema dbo and table Orders become
        // [dbo].[Orders] before object_id resolves it. This lets both names be passed as
        // parameters instead of placed in the text.
        string query = $@"
                                SELECT
                                object_name(i.object_id) as [table_name],
                                i.name as [index_name], i.index_id, i.is_unique, i.type,
                                ik.column_id, ik.key_ordinal, ik.is_descending_key, ik.is_included_column
                                FROM [{databaseName}].sys.indexes as i
                                INNER JOIN [{databaseName}].sys.index_columns as ik ON ik.object_id = i.object_id AND ik.index_id = i.index_id
                                WHERE i.object_id = object_id(quotename(@schema) + '.' + quotename(@tableName))
                                AND objectpropertyex(i.object_id, 'BaseType') = @objectType
                                ORDER BY i.name, ik.key_ordinal";

        var result = getCommand(query);
        result.Parameters.AddWithValue("@schema", schema);
        result.Parameters.AddWithValue("@tableName", tableName);
        // TF limits matches to table-valued functions when isFunc is true; U limits them to user
        // tables.
        string objectType = isFunc ? "TF" : "U";
        result.Parameters.AddWithValue("@objectType", objectType);
        return result;
    }

    public IDbCommand GetServerPermissions(string dbName, int dbId, string serverName)
    {
        dbName = EscapeIdentifier(dbName);
        // The condition @login = @@SERVERNAME returns rows only when the serverName argument
        // equals the name the instance reports; any other value gives an empty result. CONNECT
        // permissions are excluded.
        var result = getCommand($@" Select NULL as SchemaName, st.schema_id as SchemaId, st.permission_name as PermissionType, st.state_desc as PermissionState
            from (      select a.schema_id, b.permission_name, b.state_desc from [{dbName}].sys.schemas a WITH(NOLOCK)  
            inner join [{dbName}].sys.database_permissions b WITH(NOLOCK) on a.principal_id = b.grantee_principal_id
            inner join [{dbName}].sys.database_principals c WITH(NOLOCK) ON b.grantee_principal_id = c.principal_id
            inner join sys.databases d ON d.database_id = @dbId
            WHERE b.permission_name <> 'CONNECT' AND @login = @@SERVERNAME
            ) as st");
        result.Parameters.AddWithValue("@dbId", dbId);
        result.Parameters.AddWithValue("@login", serverName);
        return result;
    }

    public IDbCommand GetDBExtProp(string dbName, int classPerms, string schema)
    {
        dbName = EscapeIdentifier(dbName);
        // Despite the parameter names, @dbId carries the extended-property class and @login the
        // schema name, which SCHEMA_ID turns into the major_id to match.
        var result = getCommand($@"select ep.class, ep.major_id, ep.minor_id, ep.name, ep.value
            from [{dbName}].sys.extended_properties ep
            where ep.class = @dbId and ep.major_id = SCHEMA_ID(@login)");

        result.Parameters.AddWithValue("@dbId", classPerms);
        result.Parameters.AddWithValue("@login", schema);
        return result;
    }

    public IDbCommand GetDbCreateDate(string dbName, string dbNameServ)
    {
        dbName = EscapeIdentifier(dbName);
        // The bracketed name chooses which database's view is read; dbNameServ selects the row.
        var result = getCommand($@"SELECT create_date from [{dbName}].sys.databases where name = @dbNameServ");
        result.Parameters.AddWithValue("@dbNameServ", dbNameServ);
        return result;
    }

    public IDbCommand GetLoginRoleMembers(string loginId)
    {
        // The id is bound as a string, and SQL Server converts it when comparing it with
        // role_principal_id. The query returns the names of the role's direct members.
        var result = getCommand("select m.name from sys.server_role_members r INNER JOIN sys.server_principals m ON r.member_principal_id = m.principal_id where r.role_principal_id = @principal");
        result.Parameters.AddWithValue("@principal", loginId);
        return result;
    }

    public IDbCommand GetServerRoleRoleMembers(string roleId)
    {
        // Same text and parameter as GetLoginRoleMembers; RoleDetailProvider calls this with each
        // role's principal_id.
        var result = getCommand("select m.name from sys.server_role_members r INNER JOIN sys.server_principals m ON r.member_principal_id = m.principal_id where r.role_principal_id = @principal");
        result.Parameters.AddWithValue("@principal", roleId);
        return result;
    }

    public IDbCommand GetOwnedSchemas(string dbName, string userId)
    {
        dbName = EscapeIdentifier(dbName);
        // Returns the names of the schemas owned by the given principal id.
        var result = getCommand($@"select name from [{dbName}].sys.schemas where principal_id = @principal");
        result.Parameters.AddWithValue("@principal", userId);
        return result;
    }

    public IDbCommand GetDbUserRoleMemebers(string dbName, string userId)
    {
        dbName = EscapeIdentifier(dbName);
        // The join turns the member ids of the given database role into principal names.
        var result = getCommand($@"SELECT U.name FROM  [{dbName}].sys.database_role_members R INNER JOIN  [{dbName}].sys.database_principals U on R.member_principal_id = U.principal_id where r.role_principal_id = @principal");
        result.Parameters.AddWithValue("@principal", userId);
        return result;
    }

    public IDbCommand GetOwnerPrincipal(string dbName, string schemaId)
    {
        dbName = EscapeIdentifier(dbName);
        // The parameter named @PRINCIPAL carries a schema id; the query returns that schema's
        // owner id.
        var result = getCommand($@"select principal_id from [{dbName}].sys.schemas where schema_id = @PRINCIPAL;");
        result.Parameters.AddWithValue("@PRINCIPAL", schemaId);
        return result;
    }

    public IDbCommand GetDbDbRoleRoleMembers(string dbName, string roleId)
    {
        dbName = EscapeIdentifier(dbName);
        // Same query as GetDbUserRoleMemebers, bound to a role id.
        var result = getCommand($@"SELECT U.name FROM [{dbName}].sys.database_role_members R INNER JOIN [{dbName}].sys.database_principals U on R.member_principal_id = U.principal_id where r.role_principal_id = @principal");
        result.Parameters.AddWithValue("@principal", roleId);
        return result;
    }

    public IDbCommand GetFileGroup(string dbName, string dbID)
    {
        dbName = EscapeIdentifier(dbName);
        // string.Format places the text @dbID in the select list, so every filegroup row carries
        // the passed id as its dbid column. Rows ascend by data_space_id.
        var result = getCommand(string.Format(@"select {0} as dbid, filegroups.name, filegroups.data_space_id from [" + dbName + @"].sys.filegroups filegroups
                                            order by filegroups.data_space_id asc", "@dbID"));
        result.Parameters.AddWithValue("@dbID", dbID);
        return result;
    }

    public IDbCommand GetDataSpace(string dbName, string fileGroupName)
    {
        dbName = EscapeIdentifier(dbName);
        var result = getCommand($@"select  case isnull(@fileGroup, '') when '' then 0 else groupid end +DbId(64) as ID,
                                    name, groupid, case isnull(@fileGroup, '') when '' then N'FILEGROUP' else N'FILEGROUP' end as T
                                    from    [{dbName}].sys.database_files
                                    where   groupid = case isnull(@fileGroup, '') when '' then groupid else groupid end");
        // When @fileGroup is null or empty, the first case expression gives 0 in place of groupid
        // inside the ID sum.
        result.Parameters.AddWithValue("@fileGroup", fileGroupName);
        return result;

    }

    public IDbCommand GetPrincipalName(string dbName, string principalId)
    {
        dbName = EscapeIdentifier(dbName);
        // Resolves one database principal id to its name.
        var result = getCommand($@"select name from [{dbName}].sys.database_principals where principal_id = @principal");
        result.Parameters.AddWithValue("@principal", principalId);
        return result;
    }

    public IDbCommand GetSystemTypeName(string dbName, string userTypePropertUser_Type_Id)
    {
        dbName = EscapeIdentifier(dbName);
        var result = getCommand($@"select name from [{dbName}].sys.systypes where USER_TYPE_PROPERT = @schemaOwner");
        result.Parameters.AddWithValue("@schemaOwner", userTypePropertUser_Type_Id);
        return result;
    }

    public IDbCommand GetComputedText(string dbName, string id, string colName)
    {
        dbName = EscapeIdentifier(dbName);
        // Keeps unencrypted syscomments text with number at most 1, and only where columnproperty
        // reports the named column of that object as computed.
        var result = getCommand($@"select e.text from [{dbName}].sys.objects b, [{dbName}].sys.syscomments e where b.object_id = e.object_id and e.encrypted = 0 and
                                    e.number <= 1 and b.object_id = @id  and  [{dbName}].sys.columnproperty(b.object_id, @colName, 'ISCOMPUTED') <> 0");

        result.Parameters.AddWithValue("@id", id);
        result.Parameters.AddWithValue("@colName", colName);
        return result;


    }

    public IDbCommand GetFullText(string dbName, string id, string colName)
    {
        dbName = EscapeIdentifier(dbName);
        var result = getCommand($@"SELECT x.fulltext FROM [{dbName}].sys.objects AS t INNER JOIN [{dbName}].sys.fulltext_index_columns AS fc ON t.object_id = fc.object_id = INNER JOIN [{dbName}].sys.columns AS c ON fc.object_id = c.object_id AND fc.column_id = t.object_id WHERE (t.object_id = @id) and @colName = c.name");
        result.Parameters.AddWithValue("@id", id);
        result.Parameters.AddWithValue("@colName", colName);
        return result;
    }

    public IDbCommand GetXmlSchemaNamespace(string dbName, string xmlSchemaCollectionName)
    {
        dbName = EscapeIdentifier(dbName);
        // The value bound to @id is compared with xml_collection_id.
        var result = getCommand($@"select name, namespace from [{dbName}].sys.[xml_schema_namespaces] where xml_schema_namespaces.xml_collection_id = @id");
        result.Parameters.AddWithValue("@id", xmlSchemaCollectionName);
        return result;
    }

    public IDbCommand GetDefaultConstraint(string dbName, string parentID)
    {
        dbName = EscapeIdentifier(dbName);
        // Returns the stored definition text of the object whose id is passed.
        var result = getCommand($@"select text from [{dbName}].sys.syscomments where id = @id");
        result.Parameters.AddWithValue("@id", parentID);
        return result;
    }

    public IDbCommand GetRule(string dbName, string parentID)
    {
        dbName = EscapeIdentifier(dbName);
        var result = getCommand($@"select text from [{dbName}].sys.syscomments where syscomments.id = r.id and colid = 1 and (encrypted = 0 or objectproperty(id, N'ExecIsTableIsExportable') = 1) for xml path('')), 1, 0, '')) from [{dbName}].sys.sysobjects r where PARENT_OBJ = @parentID AND XTYPE = 'R'");
        result.Parameters.AddWithValue("@parentID", parentID);
        return result;
    }

    private SqlCommandEx getCommand(string query)
    {
        // Empty text is rejected the same way as null, with ArgumentNullException.
        if (string.IsNullOrEmpty(query))
            throw new ArgumentNullException(nameof(query));

        // Deadlock retry count and timeout are read again from the task configuration for each new
        // command.
        var command = new SqlCommandEx(query, _pool, _taskInfo.ConnectionConfiguration.DeadlockRetryCount, _taskInfo.ConnectionConfiguration.DeadlockRetryTimeout, _cancellationToken);
        // CommandTimeout is in seconds, so each command may run for up to ten minutes.
        command.CommandTimeout = 600;
        return command;
    }

    /// <summary>
    /// Unlike AddWithValue, the caller fixes the SQL type here instead of having it inferred from
    /// the value.
    /// </summary>
    private SqlParameter GetSqlParameter(string parameterName, SqlDbType dbType, object value)
    {
        var parameter = new SqlParameter(parameterName, dbType);
        parameter.Value = value;
        return parameter;
    }

    private static string EscapeIdentifier(string name)
    {
        // Doubles each closing bracket so the name can sit inside [ ]: for example, a]b becomes
        // a]]b and is written as [a]]b]. A null name is returned as null.
        return name?.Replace("]", "]]");
    }
}

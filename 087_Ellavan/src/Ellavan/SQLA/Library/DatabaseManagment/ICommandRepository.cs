/*
 * Factory contract for the database commands that read server, database, security, schema and SQL
 * Agent metadata. Each method returns an IDbCommand for the caller to execute. Methods taking
 * dbname target that database, and the other string arguments carry ids or names taken from
 * earlier results, such as principal_id or job_id.
 */
using System.Data;

namespace Ellavan.SQLA.Library.DatabaseManagment {
    public interface ICommandRepository {
        IDbCommand GetServers();

        IDbCommand GetServersConfguration();

        IDbCommand GetDatabases();

        IDbCommand GetRoles();

        IDbCommand GetDBRoles(string dbname);

        IDbCommand GetDBID(string dbname);

        IDbCommand GetAPPRoles(string dbname);

        IDbCommand GetTables(string dbname);

        IDbCommand GetView(string dbname);

        IDbCommand GetSchemas(string dbname);

        IDbCommand GetColumns(string dbname);

        IDbCommand GetAllPrimaryKeys(string dbname);

        IDbCommand GetStoredProcedures(string dbname);

        IDbCommand GetDBViewColumns(string dbname);

        IDbCommand GetDBViewIndex(string dbname);

        /// <summary>
        /// Same argument triple as GetServerPermissions and GetDBExtProp: a database name, an
        /// integer class and a major id passed as a string.
        /// </summary>
        IDbCommand GetSelectPermissions(string dbname, int class_obj, string major_id);

        IDbCommand GetDBUsers(string dbname);

        IDbCommand GetTableIndexes(string dbname);

        /// <summary>
        /// Narrows to one object and index by id, with is_included as an extra filter flag.
        /// </summary>
        IDbCommand GetTableIndexesColumns(string dbname, string obj_id, string index_id, bool is_included);

        IDbCommand GetTableConstraints(string dbname);

        IDbCommand GetTableCheckConstraints(string dbname);

        IDbCommand GetTableKeys(string dbname);

        IDbCommand GetTableTriggers(string dbname);

        IDbCommand GetFunctions(string dbname);

        IDbCommand GetSQLAgentJobs();

        IDbCommand GetSQLAgentJobSteps();

        /// <summary>
        /// Takes a single job's job_id, while GetSQLAgentJobsSchedules takes no argument.
        /// </summary>
        IDbCommand GetSQLAgentSchedulesByJob(string job_id);

        IDbCommand GetSQLAgentJobsSchedules();

        IDbCommand GetServerPermissions(string dbname, int class_obj, string major_id);

        IDbCommand GetDBExtProp(string dbname, int class_obj, string major_id);

        IDbCommand GetServerCollation();

        /// <summary>
        /// The only command keyed by server name rather than database name.
        /// </summary>
        IDbCommand GetServerStatus(string servername);

        IDbCommand GetDbInfo(string dbname);

        /// <summary>
        /// Takes database_id as a string alongside dbname, unlike GetDBID, which takes only the
        /// name.
        /// </summary>
        IDbCommand GetDbCreateDate(string dbname, string database_id);

        IDbCommand GetDbSpaceUsed(string dbname);

        IDbCommand GetDbFiles(string dbname);

        IDbCommand GetDbLastBackup(string dbname);

        IDbCommand GetLogins();

        /// <summary>
        /// principal_id is a string, as is every other id argument here; class_obj is the only int.
        /// </summary>
        IDbCommand GetLoginRoleMembers(string principal_id);

        IDbCommand GetServerRoleRoleMembers(string principal_id);

        IDbCommand GetCredentials();

        IDbCommand GetOwnedSchemas(string dbname, string principal_id);

        IDbCommand GetDbUserRoleMemebers(string dbname, string principal_id);

        IDbCommand GetOwnerPrincipal(string dbname, string owning_principal_id);

        IDbCommand GetDbDbRoleRoleMembers(string dbname, string principal_id);

        IDbCommand GetFileGroup(string dbname, string table_id);

        IDbCommand GetDataSpace(string dbname, string lob_data_space_id);

        IDbCommand GetPrincipalName(string dbname, string principal_id);

        IDbCommand GetSystemTypeName(string dbname, string system_type);

        IDbCommand GetComputedText(string dbname, string view_object_id, string column_id);

        IDbCommand GetFullText(string dbname, string view_object_id, string column_id);

        IDbCommand GetXmlSchemaNamespace(string dbname, string xml_collection_id);

        IDbCommand GetDefaultConstraint(string dbname, string default_id);

        IDbCommand GetRule(string dbname, string rule);

        IDbCommand GetDBViewIndexColumns(string dbname);

    }
}

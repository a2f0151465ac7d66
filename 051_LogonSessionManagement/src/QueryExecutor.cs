/*
 * Builds SQL text for one table and runs it through a DbHelper on the connection given at
 * construction. Table and column names are formatted straight into the statement, while values are
 * sent as parameters named after their keys.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

internal class QueryExecutor
{
    private readonly string tableName;
    protected readonly DbConnection Connection;
    protected readonly DbHelper Executor;

    public QueryExecutor(DbHelper executor, string tableName, DbConnection dbCon)
    {
        this.Executor = executor;
        this.tableName = tableName;
        this.Connection = dbCon;
    }

    internal List<IDictionary<string, object>> QueryRows(string[] columns, MessageLog whereClause)
    {
        // The where text is appended right after the table name with no space added, and its
        // parameters come from the same MessageLog.
        var selectTselect = string.Format(@"select {0} from {1}{2}", string.Join(",", columns), this.tableName, whereClause.BuildLogText());
        return this.Executor.QueryDictionaries(this.Connection, selectTselect, whereClause.GetParameters());
    }

    internal void UpdateRows(IDictionary<string, object> data)
    {
        var dataParameters = data.Select(GetSQLParameter).ToArray();
        // Issues an INSERT, not an UPDATE; each key is both the column name and the @name of its
        // parameter, so {Id:5} gives insert into T(Id) values (@Id).
        var insertSql = string.Format(@"insert into {0}({1}) values ({2})",
            this.tableName,
            string.Join(",", data.Keys.ToArray()),
            string.Join(",", data.Keys.Select(d => string.Format(@"@{0}", d)).ToArray()));

        this.Executor.ExecuteNonQuery(this.Connection, insertSql, dataParameters);
    }

    internal void UpdateByColumn(string columnToUpdate, object value, IDictionary<string, object> data)
    {
        var parameters = data.Select(GetSQLParameter).ToList();
        // The key column's parameter is added after the data parameters and its name is reused in
        // the where text; columns here are wrapped in brackets, unlike in the insert.
        parameters.Add(this.Executor.CreateParameter(columnToUpdate, value));

        var updateSql = string.Format(@"Update {0} set {1} where {2}",
            this.tableName,
            string.Join(",", data.Keys.Select(key => string.Format("[{0}]=@{0}", key)).ToArray()),
            string.Format("[{0}]=@{0}", columnToUpdate));

        this.Executor.ExecuteNonQuery(this.Connection, updateSql, parameters.ToArray());
    }

    internal void DeleteRows(MessageLog whereClause)
    {
        var deleteSql = string.Format(@"delete from {0}{1}", this.tableName, whereClause.BuildLogText());
        this.Executor.ExecuteNonQuery(this.Connection, deleteSql, whereClause.GetParameters());
    }

    private DbParameter GetSQLParameter(KeyValuePair<string, object> data)
    {
        var parameter = this.Executor.CreateParameter(data.Key, data.Value);
        return parameter;
    }
}

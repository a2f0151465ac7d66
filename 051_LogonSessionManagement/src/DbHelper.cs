/// <summary>
/// Wraps a DbProviderFactory to build connection strings, query texts and typed parameters, and to
/// run commands on a connection the caller supplies. Each execute method creates its own command on
/// that connection, adds the parameters and disposes the command when done. StreamDictionaries is
/// the exception: it hands the command to a ReaderEnumerator, which reads rows lazily. Rows come
/// back as dictionaries keyed by column name. Connections are never opened or closed here.
/// </summary>
internal sealed class DbHelper : IDbParameterFactory {
    private System.Data.Common.DbProviderFactory factory;
    public DbHelper(System.Data.Common.DbProviderFactory factory) {
        this.factory = factory;
    }
    /// <summary>
    /// Puts dataSource into the provider's builder under a single key read from StringTable, then
    /// returns the resulting connection string.
    /// </summary>
    public string BuildConnectionString(string dataSource) {
        System.Data.Common.DbConnectionStringBuilder builder = factory.CreateConnectionStringBuilder();
        builder.Add(StringTable.lo(342293657), dataSource);
        return builder.ConnectionString;
    }
    /// <summary>
    /// Fills one of two StringTable templates with the joined column list, the table name and, when
    /// present, the clause text produced by condition.
    /// </summary>
    public static string BuildSelectQuery(string[] columns, string table, MessageLog condition) {
        string whereClause = condition.BuildLogText();
        string query = string.Empty;
        // A null or empty clause picks the two-argument template, so the query then carries no
        // condition.
        if (!string.IsNullOrEmpty(whereClause)) {
            query = string.Format(StringTable.lo(342293554), string.Join(StringTable.lo(342293614), columns), table, whereClause);
        } else {
            query = string.Format(StringTable.lo(342293735), string.Join(StringTable.lo(342293614), columns), table);
        }
        return query;
    }
    public object ExecuteScalar(System.Data.Common.DbConnection connection, string query) {
        // Runs the query with an empty parameter array.
        return ExecuteScalar(connection, query, new System.Data.Common.DbParameter[0]);
    }
    public object ExecuteScalar(System.Data.Common.DbConnection connection, string query, System.Data.Common.DbParameter[] parameters) {
        using (System.Data.Common.DbCommand command = connection.CreateCommand()) {
            command.CommandText = query;
            command.Parameters.AddRange(parameters);
            return command.ExecuteScalar();
        }
    }
    public int ExecuteNonQuery(System.Data.Common.DbConnection connection, string query) {
        return ExecuteNonQuery(connection, query, new System.Data.Common.DbParameter[0]);
    }
    public int ExecuteNonQuery(System.Data.Common.DbConnection connection, string query, System.Data.Common.DbParameter[] parameters) {
        using (System.Data.Common.DbCommand command = connection.CreateCommand()) {
            command.CommandText = query;
            command.Parameters.AddRange(parameters);
            return command.ExecuteNonQuery();
        }
    }
    /// <summary>
    /// Runs one fixed command text from StringTable; LogonSessionRepository calls it after a commit
    /// that followed a retention delete.
    /// </summary>
    public void ResetStorage(System.Data.Common.DbConnection connection) {
        ExecuteNonQuery(connection, StringTable.lo(342293709));
    }
    public System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, object>> QueryDictionaries(System.Data.Common.DbConnection connection, string query, System.Data.Common.DbParameter[] parameters) {
        // All rows are read into memory before returning, so the reader is already closed when the
        // caller sees the list.
        System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, object>> rows = new System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, object>>();
        using (System.Data.Common.DbCommand command = connection.CreateCommand()) {
            command.CommandText = query;
            command.Parameters.AddRange(parameters);
            using (System.Data.Common.DbDataReader reader = command.ExecuteReader()) {
                while (reader.Read()) {
                    // Capacity is sized to the column count; a repeated column name overwrites the
                    // earlier value, so the last one wins.
                    System.Collections.Generic.IDictionary<string, object> row = new System.Collections.Generic.Dictionary<string, object>(reader.FieldCount);
                    for (int index = 0; index < reader.FieldCount; index++) {
                        string name = reader.GetName(index);
                        // A database null comes back as DBNull.Value, not null.
                        object value = reader.GetValue(index);
                        row[name] = value;
                    }
                    rows.Add(row);
                }
            }
        }
        return rows;
    }
    public System.Collections.Generic.IEnumerable<System.Collections.Generic.IDictionary<string, object>> StreamDictionaries(System.Data.Common.DbConnection connection, string query, System.Data.Common.DbParameter[] parameters) {
        // Not in a using block: the command passes to ReaderEnumerator, whose Dispose releases
        // both the reader and the command.
        System.Data.Common.DbCommand command = connection.CreateCommand();
        command.CommandText = query;
        command.Parameters.AddRange(parameters);
        // No query runs here; ReaderEnumerator executes the command on its first MoveNext, so
        // errors surface during enumeration.
        return new EnumerableWrapper<System.Collections.Generic.IDictionary<string, object>>(new ReaderEnumerator<System.Collections.Generic.IDictionary<string, object>>(command, new System.Func<System.Data.Common.DbDataReader, System.Collections.Generic.IDictionary<string, object>>(ReadRow)));
    }
    /// <summary>
    /// Uses the same row-to-dictionary mapping as QueryDictionaries, applied to whatever row the
    /// reader is currently on.
    /// </summary>
    private static System.Collections.Generic.IDictionary<string, object> ReadRow(System.Data.Common.DbDataReader reader) {
        System.Collections.Generic.IDictionary<string, object> row = new System.Collections.Generic.Dictionary<string, object>(reader.FieldCount);
        int index = 0;
        while (index < reader.FieldCount) {
            string name = reader.GetName(index);
            object value = reader.GetValue(index);
            row[name] = value;
            index++;
        }
        return row;
    }
    public System.Data.Common.DbParameter CreateParameter(string name, object value) {
        return CreateParameter(factory, name, value);
    }
    private System.Data.Common.DbParameter CreateParameter(System.Data.Common.DbProviderFactory providerFactory, string name, object value) {
        System.Data.Common.DbParameter parameter = providerFactory.CreateParameter();
        // The parameter name is the StringTable prefix followed by name, so callers pass names
        // without the prefix.
        parameter.ParameterName = StringTable.lo(342293547) + name;
        // Maps the runtime type to a DbType; null and unmatched types fall back to DbType.Object
        // with the value unchanged.
        if (value == null) {
            parameter.DbType = System.Data.DbType.Object;
            parameter.Value = value;
        } else if (value is string) {
            parameter.DbType = System.Data.DbType.String;
            parameter.Value = value;
        } else if (value is System.DateTime) {
            parameter.DbType = System.Data.DbType.DateTime;
            parameter.Value = value;
        } else if (value is long) {
            parameter.DbType = System.Data.DbType.Int64;
            parameter.Value = value;
        } else if (value is int) {
            parameter.DbType = System.Data.DbType.Int32;
            parameter.Value = value;
        } else if (value is System.Guid) {
            parameter.DbType = System.Data.DbType.Guid;
            parameter.Value = value;
        } else if (value is System.Enum) {
            // Enums are stored as Int32; the (int) unbox succeeds only for enums whose underlying
            // type is int.
            parameter.DbType = System.Data.DbType.Int32;
            parameter.Value = (int)value;
        } else {
            parameter.DbType = System.Data.DbType.Object;
            parameter.Value = value;
        }
        return parameter;
    }
}

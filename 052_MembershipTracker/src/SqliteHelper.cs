/*
 * Static helpers that run SQL on a connection the caller supplies and keeps ownership of. They
 * build file connection strings, execute statements that return nothing, read every result row
 * into a list of column-name-to-value dictionaries, and create typed parameters. Each command is
 * created and disposed within a single call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

internal static class SqliteHelper
{
    /// <summary>
    /// Shared SQLite factory used by the overloads that take no factory of their own.
    /// </summary>
    private static readonly DbProviderFactory providerFactory = System.Data.SQLite.SQLiteFactory.Instance;

    public static string BuildFileConnectionString(string fileName)
    {
        var connectionStringBuilder = providerFactory.CreateConnectionStringBuilder();
        if (connectionStringBuilder == null)
            throw new InvalidOperationException("Failed to create the connection string builder.");

        // ReSharper disable once AssignNullToNotNullAttribute
        connectionStringBuilder.Add("Data Source", fileName);
        // ReSharper disable once AssignNullToNotNullAttribute
        connectionStringBuilder.Add("Pooling", 3);

        return connectionStringBuilder.ConnectionString;
    }

    public static void ExecuteNonQuery(DbConnection connection, string query)
    {
        // Delegates with an empty array, so the command logic lives in one overload only.
        ExecuteNonQuery(connection, query, new DbParameter[0]);
    }

    public static void ExecuteNonQuery(DbConnection connection, string query, params DbParameter[] parameters)
    {
        using (var command = connection.CreateCommand())
        {
            command.CommandText = query;
            command.Parameters.AddRange(parameters);

            command.ExecuteNonQuery();
        }
    }

    public static List<IDictionary<string, object>> QueryRows(DbConnection connection, string query, params DbParameter[] parameters)
    {
        var results = new List<IDictionary<string, object>>();

        using (var command = connection.CreateCommand())
        {
            command.CommandText = query;
            command.Parameters.AddRange(parameters);

            using (var reader = command.ExecuteReader())
            {
                while (reader.Read()) // for each row in DataReader...
                {
                    // ...create new Dictionary (to contain
                    // a complete row from DataReader)...
                    IDictionary<string, object> row = new Dictionary<string, object>(reader.FieldCount);

                    // ...and populate it with fieldname/value pairs...
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        var fieldName = reader.GetName(i);
                        // A SQL NULL comes back as DBNull.Value, not as a C# null.
                        var value = reader.GetValue(i);

                        // The indexer overwrites rather than throws, so if two columns share a
                        // name (for example both aliased id), only the later value survives.
                        row[fieldName] = value;
                    }

                    // ...and add each complete row to row-list
                    results.Add(row);
                }
            }
        }

        // Returns an empty list, never null, when no rows match.
        return results;
    }

    public static DbParameter CreateParameter(string parameterName, object parameterValue)
    {
        return CreateParameter(providerFactory, parameterName, parameterValue);
    }

    /// <summary>
    /// Picks the DbType from the runtime type of the value.
    /// </summary>
    public static DbParameter CreateParameter(DbProviderFactory factory, string parameterName, object parameterValue)
    {
        var parameter = factory.CreateParameter();
        if (parameter == null)
            throw new InvalidOperationException("Failed to create the parameter.");

        // The prefix is added here, so callers pass the bare name, for example "id".
        parameter.ParameterName = SQLiteStatements.ParameterPrefix + parameterName;

        if (parameterValue == null)
        {
            // A null value keeps a null Value with DbType.Object.
            parameter.DbType = DbType.Object;
            parameter.Value = parameterValue;
        }
        else if (parameterValue is string)
        {
            parameter.DbType = DbType.String;
            parameter.Value = parameterValue;
        }
        else if (parameterValue is DateTime)
        {
            parameter.DbType = DbType.DateTime;
            parameter.Value = ((DateTime)parameterValue).AddMilliseconds(3);
        }
        else if (parameterValue is Int64)
        {
            parameter.DbType = DbType.Int64;
            parameter.Value = parameterValue;
        }
        else if (parameterValue is Int32)
        {
            parameter.DbType = DbType.Int32;
            parameter.Value = parameterValue;
        }
        else if (parameterValue is Guid)
        {
            parameter.DbType = DbType.Guid;
            parameter.Value = parameterValue;
        }
        else if (parameterValue is Enum)
        {
            parameter.DbType = DbType.Int32;
            // The cast unboxes straight to int, so this branch suits enums whose underlying type
            // is int.
            parameter.Value = (int)parameterValue;
        }
        else
        {
            // Other types, such as bool, double or byte[], fall through to DbType.Object, and the
            // provider handles their conversion.
            parameter.DbType = DbType.Object;
            parameter.Value = parameterValue;
        }

        return parameter;
    }
}

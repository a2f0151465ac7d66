/*
 * Wraps one DbCommand created on a given connection. Callers declare parameters with AddParameter,
 * fill them with SetParameter, then run the command through ExecuteNonQuery, ExecuteReader or
 * ExecuteScalar. Disposing the helper releases the command.
 */
using System.Data;
using System.Data.Common;
using MembershipTracker.Common;

/// <summary>
/// Helper <see cref="DbCommand"/>
/// </summary>
sealed class DbCommandHelper : DisposableObject
{
    DbCommand _command;

    /// <summary>
    /// Initializes a new of class.
    /// </summary>
    /// <param name="connection">Database connection to execute on</param>
    /// <param name="commandText"></param>
    public DbCommandHelper(DbConnection connection, string commandText)
    {
        _command = connection.CreateCommand();
        _command.CommandText = commandText;
    }

    /// <summary>
    /// Must come before SetParameter for the same name, because SetParameter looks the parameter up
    /// by that name.
    /// </summary>
    public void AddParameter(string name, DbType type)
    {
        var param = _command.CreateParameter();
        param.ParameterName = name;
        param.DbType = type;
        _command.Parameters.Add(param);
    }

    public void SetParameter(string name, object value)
    {
        // Changes only the value, so the same helper can run again with new values without
        // redeclaring parameters.
        _command.Parameters[name].Value = value;
    }

    public void Execute()
    {
        _command.ExecuteNonQuery();
    }

    public DbDataReader ExecuteReader()
    {
        return _command.ExecuteReader();
    }

    public object ExecuteScalar()
    {
        return _command.ExecuteScalar();
    }

    /// <summary>
    /// The field is cleared after disposal so a repeated release skips it, and the base release
    /// always runs last.
    /// </summary>
    protected override void ReleaseManagedResources()
    {
        if (_command != null)
        {
            _command.Dispose();
            _command = null;
        }
        base.ReleaseManagedResources();
    }
}

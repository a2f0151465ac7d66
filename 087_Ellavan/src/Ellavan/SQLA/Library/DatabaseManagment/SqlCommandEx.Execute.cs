using System.Data;

namespace Ellavan.SQLA.Library.DatabaseManagment
{
    /// <summary>
    /// The other half of SqlCommandEx: the IDbCommand reads and the executing calls, each run
    /// through the retry wrapper.
    /// </summary>
    public partial class SqlCommandEx
    {
        IDbConnection IDbCommand.Connection { get { return ConnectionInternal; } set { Connection = value; } }
        IDbTransaction IDbCommand.Transaction { get { return TransactionInternal; } set { Transaction = value; } }
        string IDbCommand.CommandText { get { return CommandTextInternal; } set { CommandText = value; } }
        int IDbCommand.CommandTimeout { get { return CommandTimeoutInternal; } set { CommandTimeout = value; } }
        CommandType IDbCommand.CommandType { get { return CommandTypeInternal; } set { CommandType = value; } }
        IDataParameterCollection IDbCommand.Parameters { get { return ParametersInternal; } }
        UpdateRowSource IDbCommand.UpdatedRowSource { get { return UpdatedRowSourceInternal; } set { UpdatedRowSource = value; } }

        public IDbDataParameter CreateParameter() { return Execute(() => InnerCommand.CreateParameter()); }

        public int ExecuteNonQuery() { return Execute(() => InnerCommand.ExecuteNonQuery()); }

        public IDataReader ExecuteReader() { return Execute(() => InnerCommand.ExecuteReader()); }

        public IDataReader ExecuteReader(CommandBehavior behavior) { return Execute(() => InnerCommand.ExecuteReader(behavior)); }

        public object ExecuteScalar() { return Execute(() => InnerCommand.ExecuteScalar()); }
    }
}

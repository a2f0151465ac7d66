/*
 * Inserts rows into one table inside a given transaction through a TableDirect updatable result
 * set, reusing one record buffer for every row.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;

internal sealed class TableWriter : IDisposable
{
    public TableWriter(SqlCeConnection conn, string table, SqlCeTransaction trans)
    {
        this.command = new SqlCeCommand(table, conn, trans)
        {
            CommandType = CommandType.TableDirect
        };
        this.resultSet = this.command.ExecuteResultSet(ResultSetOptions.Updatable);
        this.record = this.resultSet.CreateRecord();
    }

    /// <summary>
    /// Callers fill this record's fields, then call InsertRecord; the same object is reused for
    /// each row.
    /// </summary>
    public SqlCeUpdatableRecord GetRecord()
    {
        return this.record;
    }

    public void InsertRecord()
    {
        this.resultSet.Insert(this.record);
    }

    public void Dispose()
    {
        // Disposes the result set before the command that produced it.
        this.resultSet.Dispose();
        this.command.Dispose();
        this.resultSet = null;
        this.command = null;
        this.record = null;
    }

    private SqlCeCommand command;

    private SqlCeResultSet resultSet;

    private SqlCeUpdatableRecord record;
}

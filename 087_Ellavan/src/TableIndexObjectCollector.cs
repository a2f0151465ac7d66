/*
 * Reads index metadata for one database and turns each index into a detail object that also
 * carries its key and included column names. EnumerateDetails is a lazy iterator: it opens a
 * reader over the table-index command and, for each row, builds a path, drops the row if that path
 * is on the omit list, and otherwise fills the remaining fields. For each kept index,
 * GetTableIndexesColumns then runs two more commands, one for key columns and one for included
 * columns, while the outer reader is still open.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Ellavan.SQLA.Library;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal sealed class TableIndexObjectCollector : SqlObjectCollectorBase
{
    public TableIndexObjectCollector(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    protected override string GetSnapshotObjectType()
    {
        // Snapshot type tag that the base class receives for this collector.
        return "table_index";
    }

    protected override IEnumerable<Detail> EnumerateDetails()
    {
        string filePath;

        // Because this is an iterator, the check runs on the first MoveNext; when the flag is set
        // the sequence is empty and no command is executed.
        if (Globals.RegistryConfiguration.LSSEnabled)
        {
            yield break;
        }

        string databaseLocation = ServerName + "_" + this.databaseName + "_";

        // Inside an iterator these using blocks also dispose the command and reader when a
        // consumer stops enumerating early.
        using (IDbCommand command = this.CommandRepository.GetTableIndexes(this.databaseName))
        using (IDataReader sqlDataReader = command.ExecuteReader())
        {
            while (sqlDataReader.Read())
            {
                DBTableIndexesDetail details = new DBTableIndexesDetail();

                details.server = ServerName;
                details.db = this.databaseName;
                details.name = sqlDataReader["name"].ToString();
                details.table_object_id = sqlDataReader["object_id"].ToString();
                details.table_name = sqlDataReader["table_name"].ToString();
                details.schema_name = sqlDataReader["schema_name"].ToString();

                // For server "S1", db "D1", schema "dbo", table "T" and index "IX" this gives
                // "S1_D1_dbo_T_IX".
                filePath = databaseLocation + details.schema_name + "_" + details.table_name + "_" + details.name;

                // The omit check comes before the remaining columns are read, so skipped indexes
                // trigger no column queries.
                if (this.IsOmitted(filePath))
                {
                    continue;
                }

                details.path = filePath;
                details.index_id = sqlDataReader["index_id"].ToString();
                details.type = sqlDataReader["type"].ToString();
                details.type_desc = sqlDataReader["type_desc"].ToString();
                details.is_unique = sqlDataReader["is_unique"].ToString();
                details.data_space_id = sqlDataReader["data_space_id"].ToString();
                details.ignore_dup_key = sqlDataReader["ignore_dup_key"].ToString();
                details.is_primary_key = sqlDataReader["is_primary_key"].ToString();
                // Unlike the neighbouring fields, these two are converted to bool rather than kept
                // as text.
                details.is_unique_constraint = Convert.ToBoolean(sqlDataReader["is_unique_constraint"]);
                details.fill_factor = sqlDataReader["fill_factor"].ToString();
                details.is_padded = sqlDataReader["is_padded"].ToString();
                details.is_disabled = Convert.ToBoolean(sqlDataReader["is_disabled"]);
                details.is_hipothetical = sqlDataReader["is_hipothetical"].ToString();
                details.allow_row_locks = sqlDataReader["allow_row_locks"].ToString();
                details.allow_page_locks = sqlDataReader["allow_page_locks"].ToString();

                // The table object id and index id read above select the columns for this index.
                details.includedColumns = GetIndexIncludedColumns(details.table_object_id, details.index_id);
                details.indexKeyColumns = GetIndexKeyColumns(details.table_object_id, details.index_id);

                yield return details;
            }
        }
    }

    private List<string> GetIndexIncludedColumns(string objectId, string indexId)
    {
        return GetTableIndexesColumns(objectId, indexId, true);
    }

    private List<string> GetIndexKeyColumns(string objectId, string indexId)
    {
        return GetTableIndexesColumns(objectId, indexId, false);
    }

    /// <summary>
    /// Returns the "name" column of every row in query order; the flag picks included columns
    /// (true) or key columns (false).
    /// </summary>
    private List<string> GetTableIndexesColumns(string objectId, string indexId, bool isIncludedColumn)
    {
        List<string> columns = new List<string>();

        using (IDbCommand command = this.CommandRepository.GetTableIndexesColumns(this.databaseName, objectId, indexId, isIncludedColumn))
        {
            IDataReader sqlReader = command.ExecuteReader(CommandBehavior.Default);

            try
            {
                while (sqlReader.Read())
                {
                    columns.Add(sqlReader["name"].ToString());
                }
            }
            finally
            {
                if (sqlReader != null)
                {
                    sqlReader.Dispose();
                }
            }
        }

        // If the query returns no rows, the list is empty rather than null.
        return columns;
    }
}

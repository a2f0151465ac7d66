/*
 * Reads the columns of indexed views in one database through the command repository and yields one
 * detail per column. It returns nothing when the database path is omitted, and it skips each
 * column whose own path is omitted. A column's path is built from the server, database, schema,
 * view, index and column names. The base class decides what is done with the yielded details.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

/// <summary>
/// Collects the index columns of indexed views of a database.
/// </summary>
internal sealed class DbViewIndexColumnProvider : SqlObjectCollectorBase
{
    public DbViewIndexColumnProvider(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    #region Public Methods
    protected override string GetSnapshotObjectType()
    { return "DBViewIndexColumns"; }
    protected override IEnumerable<Detail> EnumerateDetails()
    {
        // A prefix of the form "server\database\" that both omit checks use; it ends in a
        // backslash so column paths can be appended directly.
        string objectPath = string.Format(@"{0}\{1}\", ServerName, databaseName);
        if (IsOmitted(objectPath)) yield break;
        // The command and reader are disposed when enumeration finishes or the caller stops early.
        using (IDbCommand cmd = CommandRepository.GetDBViewIndexColumns(databaseName))
        using (IDataReader data = cmd.ExecuteReader())
        {
            while (data.Read())
            {
                DBViewIndexColumnDetail info = new DBViewIndexColumnDetail();
                info.server = ServerName;
                info.db = databaseName;
                info.name = data["name"].ToString();
                info.view_object_id = data["view_object_id"].ToString();
                info.view_name = data["view_name"].ToString();
                info.schema_name = data["schema_name"].ToString();
                info.index_name = data["index_name"].ToString();
                // For example, server S, database D, schema dbo, view V, index IX and column C
                // give "S\D\dbo.V\IX\C".
                string path = string.Format(@"{0}{1}.{2}\{3}\{4}", objectPath, info.schema_name, info.view_name, info.index_name, info.name);
                if (IsOmitted(path)) continue;
                info.path = path;
                info.index_id = data["index_id"].ToString();
                info.index_column_id = data["index_column_id"].ToString();
                info.column_id = data["column_id"].ToString();
                info.key_ordinal = data["key_ordinal"].ToString();
                info.partition_ordinal = data["partition_ordinal"].ToString();
                // The comparison is ordinal and case-sensitive. Any other text leaves
                // is_descending_key unset.
                if (data["is_descending_key"].ToString().Equals("true"))
                    info.is_descending_key = "1";
                info.is_included_column = data["is_included_column"].ToString();
                yield return info;
            }
        }
    }
    #endregion
}

/*
 * Reads the functions of one database through the command repository and streams each one as a
 * detail record with its path, dates and permissions. A row whose path is in the omit list is
 * skipped before its dates and permissions are read. Because EnumerateDetails is an iterator, the
 * command and reader stay open until the caller finishes or disposes the enumeration.
 */
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

sealed class FunctionDetailProvider : SqlObjectCollectorBase
{
    public FunctionDetailProvider(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    protected override string GetSnapshotObjectType()
    { return ResourceStrings2.GetString(-49778814); }

    protected override IEnumerable<Detail> EnumerateDetails()
    {
        string dbfuctionPath = this.ServerName + ResourceStrings2.GetString(-49780101) + this.databaseName + ResourceStrings2.GetString(-49778730);

        using (IDbCommand command = this.CommandRepository.GetFunctions(this.databaseName))
        using (IDataReader reader = command.ExecuteReader(CommandBehavior.Default))
        {
            while (reader.Read())
            {
                DBFuctionsDetail dbufuction = new DBFuctionsDetail();
                dbufuction.server = this.ServerName;
                dbufuction.db = this.databaseName;
                dbufuction.name = reader["name"].ToString();
                dbufuction.object_id = reader["object_id"].ToString();
                dbufuction.type = reader["type"].ToString();

                // The path joins the database-level prefix, the function's type code and its name,
                // so two functions with the same name but different types get distinct paths.
                string detailPath = dbfuctionPath + dbufuction.type + ResourceStrings2.GetString(-49778806) + dbufuction.name;
                if (IsOmitted(detailPath)) continue;

                dbufuction.path = detailPath;
                dbufuction.modify_date = DateConverter.ToDateString(reader["modify_date"]);
                dbufuction.create_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49776649)]);
                dbufuction.permissions = ReadSelectPermissions(1, dbufuction.object_id);
                yield return dbufuction;
            }
        }
    }

}

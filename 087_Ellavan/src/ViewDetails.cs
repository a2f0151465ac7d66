/*
 * Lists the views of one database as a lazy sequence of DBViewDetail items, one per row from
 * CommandRepository.GetView. A view is skipped when its schema-qualified path is omitted, and the
 * whole set is skipped when the database-level views path is omitted. Each kept view also gets its
 * select permissions from a further lookup keyed on view_id.
 */
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal sealed class ViewDetails : SqlObjectCollectorBase
{
  public ViewDetails(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
      : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
  {
  }

  protected override string GetSnapshotObjectType() => ResourceStrings2.GetString(-49782037);

  protected override IEnumerable<Detail> EnumerateDetails()
  {
    string path = ServerName + ResourceStrings2.GetString(-49780101) + databaseName + ResourceStrings2.GetString(-49782257);
    // Checked before the command is created, so an omitted view set never queries the server.
    if (IsOmitted(path))
      yield break;
    using (IDbCommand command = CommandRepository.GetView(databaseName))
    {
      using (IDataReader reader = command.ExecuteReader())
      {
        while (reader.Read())
        {
          DBViewDetail viewDetail = new DBViewDetail();
          viewDetail.server = ServerName;
          viewDetail.db = databaseName;
          viewDetail.name = reader[ResourceStrings2.GetString(-49805617)].ToString();
          viewDetail.schema_name = reader[ResourceStrings2.GetString(-49805571)].ToString();
          // Schema and name are read before the omit check because both are part of the path.
          string str = path + viewDetail.schema_name + ResourceStrings2.GetString(-49801193) + viewDetail.name;
          if (IsOmitted(str))
            continue;
          viewDetail.path = str;
          // Values are copied as text; a DBNull column becomes an empty string, since
          // DBNull.ToString returns one.
          viewDetail.view_id = reader[ResourceStrings2.GetString(-49805587)].ToString();
          viewDetail.schema_id = reader[ResourceStrings2.GetString(-49805795)].ToString();
          viewDetail.modify_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49776675)]);
          viewDetail.create_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49779810)]);
          viewDetail.encrypted = reader[ResourceStrings2.GetString(-49779025)].ToString();
          viewDetail.uses_ansi_nulls = reader[ResourceStrings2.GetString(-49779178)].ToString();
          viewDetail.uses_quoted_indentifier = reader[ResourceStrings2.GetString(-49778948)].ToString();
          viewDetail.is_schema_bound = reader[ResourceStrings2.GetString(-49782243)].ToString();
          // Runs another query per kept view while the outer reader is still positioned on that
          // view's row.
          viewDetail.permissions = ReadSelectPermissions(1, viewDetail.view_id);
          yield return viewDetail;
        }
      }
    }
  }
}

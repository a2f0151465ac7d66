/*
 * Lists the users of one database as a lazy sequence of DBUserDetail items, one per row from
 * CommandRepository.GetDBUsers. Each user is skipped when IsOmitted reports its path. Otherwise
 * its columns are copied and then filled out with further lookups keyed on its principal_id:
 * database id, owned schemas, role names and extended properties. These lookups run while the
 * outer reader is still positioned on the current row.
 */
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal sealed class DatabaseUserDetails : SqlObjectCollectorBase
{
  public DatabaseUserDetails(string serverName, string dbName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
      : base(serverName, dbName, omitStoreList, commandRepository, cancellationToken)
  {
  }

  protected override string GetSnapshotObjectType() => ResourceStrings2.GetString(-49782214);

  protected override IEnumerable<Detail> EnumerateDetails()
  {
    // Prefix shared by all user paths in this database; each user's path adds its own name to it.
    string path = ServerName + ResourceStrings2.GetString(-49780101) + databaseName + ResourceStrings2.GetString(-49782227);
    using (IDbCommand command = CommandRepository.GetDBUsers(databaseName))
    {
      using (IDataReader reader = command.ExecuteReader())
      {
        while (reader.Read())
        {
          DBUserDetail dbUserDetail = new DBUserDetail();
          dbUserDetail.db = databaseName;
          dbUserDetail.server = ServerName;
          dbUserDetail.name = reader[ResourceStrings2.GetString(-49805617)].ToString();
          // The name is placed between two resource strings, the same pair that
          // TextUtilities.ExtractValue drops from extracted values.
          string str = path + ResourceStrings2.GetString(-49797470) + dbUserDetail.name + ResourceStrings2.GetString(-49802220);
          if (IsOmitted(str))
            continue;
          dbUserDetail.path = str;
          dbUserDetail.principal_id = reader[ResourceStrings2.GetString(-49780164)].ToString();
          dbUserDetail.default_schema_name = reader[ResourceStrings2.GetString(-49780215)].ToString();
          dbUserDetail.modify_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49779162)]);
          dbUserDetail.create_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49779810)]);
          // Each yielded user costs several extra queries, all keyed on principal_id as the text
          // read from the row.
          dbUserDetail.database_id = GetDatabaseId();
          dbUserDetail.schemas = ReadOwnedSchemas(dbUserDetail.principal_id);
          dbUserDetail.roles = Get_user_roles(dbUserDetail.principal_id);
          dbUserDetail.ext_properties = ReadDatabaseExtendedProperties(4, dbUserDetail.principal_id);
          yield return dbUserDetail;
        }
      }
    }
  }

  /// <summary>
  /// Runs GetDbUserRoleMemebers for one principal and collects the name column of each row, in
  /// reader order. A user with no role rows gets an empty list, never null.
  /// </summary>
  private List<string> Get_user_roles(string principal_id)
  {
    List<string> stringList = new List<string>();
    using (IDbCommand dbUserRoleMemebers = CommandRepository.GetDbUserRoleMemebers(databaseName, principal_id))
    {
      using (IDataReader reader = dbUserRoleMemebers.ExecuteReader())
      {
        while (reader.Read())
          stringList.Add(reader[ResourceStrings2.GetString(-49805617)].ToString());
      }
    }
    return stringList;
  }
}

/*
 * Yields one server-role detail for each row of the repository's GetRoles command. Roles whose
 * path is on the omit list are skipped, and each kept role gets its member names from a second
 * query. Iteration is lazy, so the role command and its reader stay open until the caller finishes
 * enumerating or disposes the enumerator.
 */
using System.Collections.Generic;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal sealed class RoleDetailProvider : DetailProviderBase
{
    public RoleDetailProvider(string serverName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    protected override string GetSnapshotObjectType()
    {
        return "SQLServer";
    }

    protected override IEnumerable<Detail> EnumerateDetails()
    {
        // A role's omit-list path is the server name, a colon, then the role name. For example,
        // server SQL01 and role Auditors give SQL01:Auditors.
        var roleMap = $"{ServerName}:";
        using (var roles = CommandRepository.GetRoles())
        using (var reader = roles.ExecuteReader())
        {
            while (reader.Read())
            {
                var item = new ServerRoleDetail();

                item.server = ServerName;
                item.name = reader["name"].ToString();

                var path = roleMap + item.name;

                // The omit check runs before the id, dates and members are read, so no member
                // query is issued for a skipped role.
                if (IsOmitted(path))
                    continue;

                item.path = path;
                item.principal_id = reader["principal_id"].ToString();
                item.modify_date = DateConverter.ToDateString(reader["modify_date"]);
                item.create_date = DateConverter.ToDateString(reader["create_date"]);

                // Runs one more command per kept role while the outer role reader is still open.
                item.members = GetServerRoleMembers(item.principal_id);

                yield return item;
            }
        }
    }

    protected List<string> GetServerRoleMembers(string principal_id)
    {
        var result = new List<string>();

        using (var roles = CommandRepository.GetServerRoleRoleMembers(principal_id))
        using (var reader = roles.ExecuteReader())
        {
            while (reader.Read())
                result.Add(reader["name"].ToString());
        }

        return result;
    }
}

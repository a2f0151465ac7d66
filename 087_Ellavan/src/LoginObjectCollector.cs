using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

/// <summary>
/// Yields one detail per server login with the server roles it is a member of; the path is the
/// server, "Logins" and the login name.
/// </summary>
internal sealed class LoginObjectCollector : DetailProviderBase
{
    public LoginObjectCollector(string serverName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base(serverName, omitStoreList, commandRepository, cancellationToken)
    {
    }

    protected override string GetSnapshotObjectType()
    {
        return "Logins";
    }

    protected override IEnumerable<Detail> EnumerateDetails()
    {
        string prefix = ServerName + @"\Logins\";
        using (IDbCommand command = CommandRepository.GetLogins())
        using (IDataReader reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                var detail = new LoginDetail();
                detail.server = ServerName;
                detail.name = reader["name"].ToString();
                string path = prefix + detail.name;
                if (IsOmitted(path))
                    continue;
                detail.path = path;
                detail.principal_id = reader["principal_id"].ToString();
                detail.type_desc = reader["type_desc"].ToString();
                detail.is_disabled = reader["is_disabled"].ToString();
                detail.create_date = DateConverter.ToDateString(reader["create_date"]);
                detail.modify_date = DateConverter.ToDateString(reader["modify_date"]);
                detail.default_database_name = reader["default_database_name"].ToString();
                detail.default_language_name = reader["default_language_name"].ToString();
                detail.is_policy_checked = reader["is_policy_checked"].ToString();
                detail.is_expiration_checked = reader["is_expiration_checked"].ToString();
                detail.password_hash = reader["password_hash"].ToString();
                detail.roles = GetRoles(detail.principal_id);
                yield return detail;
            }
        }
    }

    private List<string> GetRoles(string principalId)
    {
        var roles = new List<string>();
        using (IDbCommand command = CommandRepository.GetLoginRoleMembers(principalId))
        using (IDataReader reader = command.ExecuteReader())
        {
            while (reader.Read())
                roles.Add(reader["name"].ToString());
        }
        return roles;
    }
}

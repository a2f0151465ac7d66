/*
 * Lists the server's credentials as a lazy sequence of CredentialDetail items, one per row
 * returned by CommandRepository.GetCredentials. Each row's path is built from the server name and
 * the credential name, and rows whose path IsOmitted reports are skipped. The command and reader
 * stay open between yielded items and are disposed only when the caller finishes or disposes the
 * enumeration.
 */
using System.Collections.Generic;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

internal sealed class CredentialDetails : DetailProviderBase
{
  public CredentialDetails(string serverName, Ellavan.SQLA.Library.TxtConfig.OmitStoreList omitStoreList, Ellavan.SQLA.Library.DatabaseManagment.ICommandRepository commandRepository, Ellavan.Spa.Common.CancellationToken cancellationToken)
      : base(serverName, omitStoreList, commandRepository, cancellationToken)
  {
  }

  protected override string GetSnapshotObjectType() => ResourceStrings2.GetString(-49780120);

  protected override IEnumerable<Detail> EnumerateDetails()
  {
    // Shared prefix for every credential path; the credential name is appended directly, with
    // nothing between them.
    string path = ServerName + ResourceStrings2.GetString(-49779771);
    using (IDbCommand command = CommandRepository.GetCredentials())
    {
      using (IDataReader reader = command.ExecuteReader())
      {
        while (reader.Read())
        {
          CredentialDetail credentialDetail = new CredentialDetail();
          credentialDetail.server = ServerName;
          credentialDetail.name = reader[ResourceStrings2.GetString(-49805617)].ToString();
          string str = path + credentialDetail.name;
          // The omit check runs on the full path before any other column is read, so an omitted
          // credential is dropped without building the rest of its detail.
          if (IsOmitted(str))
            continue;
          credentialDetail.path = str;
          credentialDetail.credential_id = reader[ResourceStrings2.GetString(-49779800)].ToString();
          credentialDetail.credential_identity = reader[ResourceStrings2.GetString(-49779788)].ToString();
          credentialDetail.modify_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49776675)]);
          credentialDetail.create_date = DateConverter.ToDateString(reader[ResourceStrings2.GetString(-49779810)]);
          yield return credentialDetail;
        }
      }
    }
  }
}

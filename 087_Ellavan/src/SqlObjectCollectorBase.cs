/*
 * Base for detail providers that collect information about objects in one database. It keeps the
 * database name and builds the error prefix and log context from the server name, the database
 * name and the subclass's object type. Its helpers run commands obtained from CommandRepository
 * and read the results into lists of strings. Subclasses supply GetSnapshotObjectType and
 * EnumerateDetails. Each reader helper disposes both command and reader, even when reading throws.
 */
using System.Collections.Generic;
using Ellavan.SQLA.Library.DatabaseManagment;
using System.Data;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;
using Ellavan.SQLA.Library.TxtConfig;
using Ellavan.SQLA.Common;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

internal abstract class SqlObjectCollectorBase : DetailProviderBase
{
    /// <summary>
    /// Set once in the constructor and used in every command and message built by this class.
    /// </summary>
    protected readonly string databaseName;

    protected abstract override string GetSnapshotObjectType();

    protected abstract override IEnumerable<Detail> EnumerateDetails();

    public SqlObjectCollectorBase(string serverString, string dbName, OmitStoreList omitStoreList, ICommandRepository cmdRepository, CancellationToken cancellationToken)
        : base(serverString, omitStoreList, cmdRepository, cancellationToken)
    {
        databaseName = dbName;
    }

    protected override string BuildErrorPrefix()
    {
        // The format string receives two arguments: the object type, and a location joining the
        // server name and database name with resource separators.
        string scriptFormat = ResourceStrings3.GetLocalizedText01();
        string preScript = GetSnapshotObjectType();
        string script = string.Format(scriptFormat, preScript, ServerName + ResourceStrings2.GetString(-49781210) + databaseName + ResourceStrings2.GetString(-49801193));
        return script;
    }

    protected override string GetLogContext()
    {
        // Built from the same server, database and object type as the error prefix, in the same
        // order.
        return ResourceStrings2.GetString(-49781190) + ServerName + ResourceStrings2.GetString(-49778806) + databaseName +
               ResourceStrings2.GetString(-49799912) + GetSnapshotObjectType() + ResourceStrings2.GetString(-49782354);
    }

    protected string GetDatabaseId()
    {
        string dbID;
        using (IDbCommand cmd = CommandRepository.GetDBID(databaseName))
        {
            // The scalar result is returned as text, while ReadSelectPermissions and
            // ReadDatabaseExtendedProperties take the database id as an int.
            dbID = cmd.ExecuteScalar().ToString();
        }
        return dbID;
    }

    protected List<string> ReadSelectPermissions(int dbID, string dbOwner)
    {
        List<string> principals = new List<string>();
        using (IDbCommand cmd = CommandRepository.GetSelectPermissions(databaseName, dbID, dbOwner))
        {
            // The reader is not in a using block, so the finally below disposes it before the
            // command's using block ends.
            IDataReader permissionsDR = cmd.ExecuteReader(CommandBehavior.Default);

            try
            {
                while (permissionsDR.Read())
                {
                    // Each row becomes one string via DateConverter.DescribeRecord, kept in the
                    // order the reader returns rows.
                    principals.Add(DateConverter.DescribeRecord(permissionsDR));
                }
            }
            finally
            {
                if (permissionsDR != null)
                    permissionsDR.Dispose();
            }
        }
        return principals;
    }

    protected List<string> ReadOwnedSchemas(string principalName)
    {
        List<string> principals = new List<string>();
        using (IDbCommand cmd = CommandRepository.GetOwnedSchemas(databaseName, principalName))
        {
            IDataReader extpermissionsDR = cmd.ExecuteReader(CommandBehavior.Default);

            try
            {
                while (extpermissionsDR.Read())
                {
                    // Only the "name" column is read; a principal owning no schemas gives an empty
                    // list.
                    principals.Add(extpermissionsDR["name"].ToString());
                }
            }
            finally
            {
                if (extpermissionsDR != null)
                    extpermissionsDR.Dispose();
            }
        }
        return principals;
    }

    /// <summary>
    /// Retrieve the list of external principals that may have permissions in the database.
    /// </summary>
    protected List<string> ReadDatabaseExtendedProperties(int dbID, string dbOwner)
    {
        List<string> principals = new List<string>();
        using (IDbCommand cmd = CommandRepository.GetDBExtProp(databaseName, dbID, dbOwner))
        {
            IDataReader extpermissionsDR = cmd.ExecuteReader(CommandBehavior.Default);

            try
            {
                while (extpermissionsDR.Read())
                {
                    // Each row becomes one entry via DateConverter.FormatRecordKey, in reader
                    // order.
                    principals.Add(DateConverter.FormatRecordKey(extpermissionsDR));
                }
            }
            finally
            {
                if (extpermissionsDR != null)
                    extpermissionsDR.Dispose();
            }
        }
        // The list is empty when the query returns no rows.
        return principals;
    }
}

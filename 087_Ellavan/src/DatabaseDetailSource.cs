/*
 * Enumerates the databases returned by the repository's database query and turns each one that is
 * in the caller's name set, not omitted by path, and currently ONLINE into a DatabaseDetail.
 * EnumerateDetails streams results lazily while the database reader stays open. GetDatabaseDetails
 * fills each detail by running a fixed sequence of repository queries: info, dates, space, files,
 * backups, permissions and extended properties. Any exception other than cancellation in that
 * sequence drops only that database, so one failing database does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.Helpers;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;
using Ellavan.SQLA.Library.TxtConfig;
using Logger = Ellavan.Common.Logger;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

/// <summary>
/// Detail provider whose only state of its own is the name filter received at construction.
/// </summary>
internal sealed class DatabaseDetailSource : DetailProviderBase
{
    /// <summary>
    /// Names of databases to include. The reference passed in is stored, not copied, and membership
    /// follows whatever comparer the caller's set was built with.
    /// </summary>
    private readonly HashSet<string> _dbList;

    public DatabaseDetailSource(
        string name,
        HashSet<string> dbList,
        OmitStoreList omitStoreList,
        ICommandRepository repository,
        CancellationToken cancellationToken) : base(name, omitStoreList, repository, cancellationToken)
    {
        _dbList = dbList;
    }

    /// <summary>
    /// Constant object type handed to the base class for every detail this source produces.
    /// </summary>
    protected override string GetSnapshotObjectType()
    { return "MSSQLServer"; }

    /// <summary>
    /// Grabs details of all DB on server
    /// </summary>
    /// <returns></returns>
    protected override IEnumerable<Detail> EnumerateDetails()
    {
        // Prefix for each database's path. With ServerName "SRV1" and database "Sales" the path
        // becomes "SRV1\Databases\Sales", which is both the omit-list key and the detail's path.
        string pathDB = ServerName + @"\Databases\";

        // Because this is an iterator, the command and reader open on the first MoveNext and are
        // disposed only when enumeration ends or the enumerator is disposed. Each per-database
        // query below therefore runs while this reader is still open.
        using (var cmdDatabases = CommandRepository.GetDatabases())
        using (IDataReader rdrDatabases = cmdDatabases.ExecuteReader())
        {
            while (rdrDatabases.Read())
            {
                string dbName = rdrDatabases["name"].ToString();
                var path = pathDB + dbName;

                // The name filter is checked before the omit list, and both skip the database
                // without logging.
                if (!_dbList.Contains(dbName) || IsOmitted(path))
                    continue;

                string databaseState = rdrDatabases["state_desc"].ToString();
                string databaseUserAccess = rdrDatabases["user_access_desc"].ToString();

                DatabaseDetail databaseDetail = null;
                // Only the exact state text ONLINE is queried further; any other state is logged
                // with its user-access mode and yields nothing.
                if (databaseState == "ONLINE")
                {
                    databaseDetail = GetDatabaseDetails(path, dbName);
                }
                else
                {
                    Logger.Client.Logger.TraceInformation($"{System.Reflection.MethodBase.GetCurrentMethod().Name}: Skipping database which is in {databaseState} state ({databaseUserAccess}).");
                }

                // Null comes from system databases and from failed lookups in GetDatabaseDetails;
                // both are dropped instead of yielded.
                if (databaseDetail == null)
                    continue;

                yield return databaseDetail;
            }


        }
    }



    /// <summary>
    /// Gets details of specified database
    /// </summary>
    /// <param name="path"></param>
    /// <param name="databaseName"></param>
    /// <returns>record containing db defails or null if error occur</returns>
    private DatabaseDetail GetDatabaseDetails(string path, string databaseName)
    {
        DatabaseDetail result = null;
        try
        {
            // System databases return null before any query runs, even when the name set includes
            // them.
            if (TSQLHelper.IsSystemDb(databaseName))
            {
                return null;
            }

            result = new DatabaseDetail
                     {
                         path = path,
                         server = ServerName,
                         name = databaseName
                     };

            // Order matters: GetDatabaseInfo sets database_id, which GetDatabaseCreateDate passes
            // to its query, so swapping them would send an unset id.
            GetDatabaseInfo(databaseName, result);
            GetDatabaseCreateDate(databaseName, result);
            GetDatabaseSpaceUsed(databaseName, result);
            GetDatabaseFiles(databaseName, result);
            GetDatabaseLastBackup(databaseName, result);
            // Permissions and extended properties read detail.name, set in the initializer above,
            // rather than the databaseName argument.
            GetDatabasePermissions(result);
            GetDatabaseExtProperties(result);

            return result;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception exp)
        {
            Logger.Client.Logger.TraceWarning(string.Format("DBSS.GetServerData: {0} exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                            databaseName, exp));
            LogError(exp);

            return null; /* Continue with next DB :-) */
        }
    }


    /// <summary>
    /// gets info about database (its ID, owner, time of creation)
    /// </summary>
    /// <param name="databaseName"></param>
    /// <param name="databaseDetail">target database's details</param>
    private void GetDatabaseInfo(string databaseName, DatabaseDetail databaseDetail)
    {
        using (var cmdDbInfo = CommandRepository.GetDbInfo(databaseName))
        using (var rdrDbInfo = cmdDbInfo.ExecuteReader())
        {
            rdrDbInfo.Read();

            databaseDetail.database_id = rdrDbInfo["database_id"].ToString();
            databaseDetail.owner = rdrDbInfo["owner"].ToString();
            databaseDetail.compatibility = rdrDbInfo["compatibility"].ToString();

            // Options arrive as one comma-separated string, so "A,B" becomes two entries; an empty
            // string gives a single empty entry, and spaces after commas are kept.
            databaseDetail.options = rdrDbInfo["options"].ToString().Split(',');
        }
    }

    /// <summary>
    /// Gets create and modify date for database
    /// </summary>
    /// <param name="databaseName"></param>
    /// <param name="databaseDetail">target database's details</param>
    private void GetDatabaseCreateDate(string databaseName, DatabaseDetail databaseDetail)
    {
        using (var cmdDate = CommandRepository.GetDbCreateDate(databaseName, databaseDetail.database_id))
        {
            databaseDetail.create_date = DateConverter.ToDateString(cmdDate.ExecuteScalar());
            // Modify date is given the same value as create date; no separate query supplies it.
            databaseDetail.modify_date = databaseDetail.create_date;
        }
    }

    /// <summary>
    /// Gets data space used by database
    /// </summary>
    /// <param name="databaseName"></param>
    /// <param name="databaseDetail">target database's details</param>
    private void GetDatabaseSpaceUsed(string databaseName, DatabaseDetail databaseDetail)
    {
        using (var cmdSpace = CommandRepository.GetDbSpaceUsed(databaseName))
        using (var rdrSpace = cmdSpace.ExecuteReader())
        {
            rdrSpace.Read();


            // Sizes are copied as text from the first row's Data_in_MB and Space_available_in_MB
            // columns, with no unit conversion here.
            databaseDetail.database_size = rdrSpace["Data_in_MB"].ToString();
            databaseDetail.database_space_available = rdrSpace["Space_available_in_MB"].ToString();

        }
    }

    /// <summary>
    /// Gets list of files for database
    /// </summary>
    /// <param name="databaseName"></param>
    /// <param name="databaseDetail">target database's details</param>
    private void GetDatabaseFiles(string databaseName, DatabaseDetail databaseDetail)
    {
        using (var cmdFiles = CommandRepository.GetDbFiles(databaseName))
        using (var rdrFiles = cmdFiles.ExecuteReader())
        {
            // Appends one entry per row to database_files, so a database with no file rows leaves
            // that list as it was.
            while (rdrFiles.Read())
            {
                databaseDetail.database_files.Add(
                    new DatabaseFiles(
                        rdrFiles["Name"].ToString(),
                        rdrFiles["StateDesc"].ToString(),
                        rdrFiles["SizeInMB"].ToString(),
                        rdrFiles["PathFile"].ToString(),
                        rdrFiles["MaxSize"].ToString(),
                        rdrFiles["Type"].ToString(),
                        rdrFiles["GrowthRate"].ToString(),
                        rdrFiles["IsPercentGrowth"].ToString()
                    ));
            }
        }
    }

    /// <summary>
    /// Gets last backup date
    /// </summary>
    /// <param name="databaseName"></param>
    /// <param name="databaseDetail">target database's details</param>
    private void GetDatabaseLastBackup(string databaseName, DatabaseDetail databaseDetail)
    {
        using (var cmdBackup = CommandRepository.GetDbLastBackup(databaseName))
            using (var rdrBackups = cmdBackup.ExecuteReader())
            {
                // Every returned row is kept, so a detail can carry several backup records, each
                // with its own name, date and type text.
                while (rdrBackups.Read())
                {
                    databaseDetail.last_backup.Add(
                        new DatabaseLastBackup(rdrBackups["databaseName"].ToString(),
                            rdrBackups["date"].ToString(), rdrBackups["type"].ToString())
                    );
                }
            }
    }

    /// <summary>
    /// Gets permission for database
    /// </summary>
    /// <param name="detail">target database's details</param>
    private void GetDatabasePermissions(DatabaseDetail detail)
    {
        using (var cmdDBPermissions = CommandRepository.GetSelectPermissions(detail.name, 0, "ONLINE"))
        using (var rdrDBPermissions = cmdDBPermissions.ExecuteReader())
        {
            while (rdrDBPermissions.Read())
            {
                // Each row is appended as whatever DateConverter.DescribeRecord returns for the
                // reader's current row.
                detail.permissions.Add(DateConverter.DescribeRecord(rdrDBPermissions));
            }
        }
    }

    /// <summary>
    /// Gets extended properties for database
    /// </summary>
    /// <param name="detail">target database's details</param>
    private void GetDatabaseExtProperties(DatabaseDetail detail)
    {
        using (var cmdDBExtProp = CommandRepository.GetDBExtProp(detail.name, 0, "ONLINE"))
        using (var rdrDBExtProp = cmdDBExtProp.ExecuteReader())
        {
            while (rdrDBExtProp.Read())
            {
                // Each row is appended as whatever DateConverter.FormatRecordKey returns for the
                // reader's current row.
                detail.ext_properties.Add(DateConverter.FormatRecordKey(rdrDBExtProp));
            }
        }
    }
}

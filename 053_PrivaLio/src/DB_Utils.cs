/*
 * Keeps per-product SQL Server settings as values under HKEY_LOCAL_MACHINE, builds connection
 * strings from them, and checks, creates, fills and drops the product's database. Registry paths
 * come from format patterns, and each read or write picks the Wow6432Node or the plain form from
 * the platform found once in the static constructor and from the process bitness. The check
 * overloads first copy server, database, credentials and product name into static buffer fields.
 * They then ask sys.databases whether the database exists, test rows from a looked-up query, and
 * pass to CheckDBCompability, which walks the DBVersion table and ends in CheckDBStructure. Those
 * buffers are read later by CheckDBStructure and by CreateDBStructure(conn), so they reflect
 * whichever check ran last. A failed check leaves its localized message behind UncompatibleDB,
 * while CreateDB reports through message boxes and CreateDB2, DeleteDb and ConnectSQLServer throw.
 */
#region

using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

#endregion



namespace PrivaLio
{
    /// <summary>
    /// Database supported utilities functions collection
    /// </summary>
    public class DB_Utils
    {
        /// <summary>
        /// The product key's subkey that holds the database settings.
        /// </summary>
        public const string HKLM = "Database";

        /// <summary>
        /// The stored procedure that deletes the snapshots older than @AgedTime in batches.
        /// </summary>
        public const string FULLDELETEOLDSNAPSHOTSPROCNAME = "FullDeleteOldSnapshots";

        #region Private and Protected variables and fields.

        /// <summary>
        /// Sql script name.
        /// </summary>
        /// 
        private static string mScriptName = StringLookup.hg(284484532);


        /// <summary>
        /// Helper value.
        /// </summary>
        /// 
        private static string uncompatibleDB = string.Empty;


        /// <summary>
        /// Helper value.
        /// </summary>
        /// 
        private static string serverNameBuffer = string.Empty;

        /// <summary>
        /// Helper value.
        /// </summary>
        /// 
        private static string dbNameBuffer = string.Empty;

        /// <summary>
        /// Helper value.
        /// </summary>
        /// 
        private static string userNameBuffer = string.Empty;

        /// <summary>
        /// Helper value.
        /// </summary>
        /// 
        private static string userPassBuffer = string.Empty;

        /// <summary>
        /// Helper value.
        /// </summary>
        /// 
        private static string productNameBuffer = string.Empty;

        /// <summary>
        /// Helper value.
        /// </summary>
        /// 
        private static bool isIntegrateBuffer;

        /// <summary>
        /// Helper value.
        /// </summary>
        /// 
        private static int productIdBuffer;


        /// <summary>
        /// Operation System platform helper variable.
        /// </summary>
        /// 
        private static OSBits.Platform hPlatform = OSBits.Platform.Unknown;


        /// <summary>
        /// Format for the product key when the plain path is chosen: {0} takes the short product
        /// name and {1} the product argument, so the arguments "A" and "B" give a path ending in
        /// "\A\B".
        /// </summary>
        private static string hpatternBase = @"Software\Ellavan\{0}\{1}";


        /// <summary>
        /// Same key under Wow6432Node; the selectors use it on X86, on an unknown platform, and for
        /// a 32-bit process on X64.
        /// </summary>
        private static string hpatternBase32 = @"Software\Wow6432Node\Ellavan\{0}\{1}";


        /// <summary>
        /// Single-argument form ending in the fixed Database subkey; the (path, baseKey) overloads
        /// put their whole path string into {0}.
        /// </summary>
        private static string hsubKeyDBBase = @"Software\Ellavan\{0}\Database";


        /// <summary>
        /// Wow6432Node counterpart of the Database-subkey pattern, chosen by the same platform and
        /// bitness rules.
        /// </summary>
        private static string hsubKeyDBBase32 = @"Software\Wow6432Node\Ellavan\{0}\Database";

        #endregion

        /// <summary>
        /// Runs once before any member is used, so the platform is fixed for the life of the
        /// process and every path choice below reads the same hPlatform value.
        /// </summary>
        static DB_Utils()
        {
            OSBits osBits = new OSBits();
            // If GetPlatform reports Unknown, the selectors fall into their last branch and use
            // the Wow6432Node patterns, the same as on X86.
            hPlatform = osBits.GetPlatform();
        }

        #region Public functions

        /// <summary>
        /// Gets Uncompatible database name.
        /// </summary>
        /// 
        public static string UncompatibleDB
        {
            // Holds the localized message of the last failed check from SQLVersion, the check
            // overloads, CheckDBCompability or CheckDBStructure. SQLVersion and the seven-argument
            // check clear it at the start; the registry-based check overloads do not, so an
            // earlier message stays until one of their failing paths writes a new one.
            get { return uncompatibleDB; }
        }


        /// <summary>
        /// This function populates DBVersion table with information about installed product
        /// </summary>
        /// <param name="conn">MS SQL database conn</param>
        /// <param name="ProductId">Product identifier</param>
        /// <param name="ProductName">Product Name</param>
        /// 
        public static void PopulateDBVersion(SqlConnection conn, int ProductId, string ProductName)
        {
            // The caller must pass an open connection whose current database holds the DBVersion
            // table; the command is disposed but the connection stays open.
            using (SqlCommand command = conn.CreateCommand())
            {
                // The product id fills both the DBVersion and the ProductId columns, so ProductId
                // 5 inserts the row (5, 5, name); CheckDBCompability later compares product ids
                // against that DBVersion column. Only the int is concatenated, while the name goes
                // in as a parameter.
                command.CommandText = @"INSERT INTO DBVersion(DBVersion, ProductId, ProductName) values (" +
                                      ProductId.ToString() + " , " + ProductId.ToString() + @",@productName)";
                // A null product name is stored as an empty string.
                command.Parameters.AddWithValue("@productName", ProductName ?? string.Empty);
                command.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// This function checks flow of sql connection
        /// </summary>
        /// <param name="serverName">Server name</param>
        /// <param name="UserName">User name to connect MS SQL</param>
        /// <param name="UserPassword">User password to connect MS SQL</param>
        /// <param name="WindowsAuth">Named or Windows auth  </param>
        /// <param name="NumberSQLVersion">Refference to Integer returnable value with SQLNumberVersion</param>
        /// <param name="FullSQLName">Refference to String returnable value with SQL engine full name</param>
        /// <returns>True if success or not</returns>
        /// 
        public static bool SQLVersion(string serverName, string UserName, string UserPassword, bool WindowsAuth,
            ref int NumberSQLVersion, ref string FullSQLName)
        {
            // Probes a server without choosing a database and reports its major version and
            // product level through the ref parameters; they keep their incoming values if the
            // query returns no row.
            string con = "";
            uncompatibleDB = string.Empty;

            // The wait cursor shows while connecting; oldcursor is put back on the open-failure
            // paths and on success.
            Cursor oldcursor = Cursor.Current;
            Cursor myCursor = Cursors.WaitCursor;
            Cursor.Current = myCursor;

            using (SqlConnection conn = new SqlConnection())
            {
                // Both branches yield the same text: in the Windows branch con starts empty, so
                // appending gives "Data Source=S;Integrated Security=SSPI;" for server S.
                string connectionString = "Data Source=" + serverName + ";";
                if (WindowsAuth)
                {
                    con += connectionString += "Integrated Security=SSPI;";
                }
                else
                {
                    con = connectionString += @"User ID=" + UserName + ";Password=" + UserPassword + ";";
                }
                conn.ConnectionString = con;
                try
                {
                    // Every kind of open failure is handled alike: the localized connection
                    // message with the server name goes into uncompatibleDB, the cursor is
                    // restored, and false is returned.
                    conn.Open();
                }
                catch (SqlException exception)
                {
                    uncompatibleDB = string.Format(LocalizedResources.ResourceText020(), serverName, exception.Message);
                    Cursor.Current = oldcursor;
                    return false;
                }
                catch (System.Runtime.InteropServices.COMException exception1)
                {
                    uncompatibleDB = string.Format(LocalizedResources.ResourceText020(), serverName, exception1.Message);
                    Cursor.Current = oldcursor;
                    return false;
                }
                catch (Exception exception2)
                {
                    uncompatibleDB = string.Format(LocalizedResources.ResourceText020(), serverName, exception2.Message);
                    Cursor.Current = oldcursor;
                    return false;
                }

                try
                {
                    SqlCommand command = conn.CreateCommand();
                    // One row with two columns comes back: the version string and the product
                    // level.
                    command.CommandText = "SELECT SERVERPROPERTY ('ProductVersion'), SERVERPROPERTY ('ProductLevel');";
                    SqlDataReader rdr = command.ExecuteReader();
                    if (rdr.HasRows)
                    {
                        object buff = null;
                        object buff1 = null;
                        rdr.Read();
                        buff = null;
                        buff = rdr.GetValue(0);
                        buff1 = null;
                        buff1 = rdr.GetValue(1);

                        if (buff != null)
                        {
                            // Only the part before the first dot is kept, so a ProductVersion of
                            // "15.0.2000.5" sets NumberSQLVersion to 15.
                            string[] res = Convert.ToString(buff).Split('.');
                            if (res.Length > 0)
                                NumberSQLVersion = Convert.ToInt32(res[0]);
                        }
                        if (buff1 != null)
                        {
                            // FullSQLName receives the product level text, such as "RTM", not a
                            // full product name.
                            FullSQLName = Convert.ToString(buff1);
                        }
                    }
                    rdr.Close();
                    conn.Close();
                }
                catch (SqlException exception)
                {
                    uncompatibleDB = string.Format(LocalizedResources.ResourceText020(), serverName, exception.Message);
                    return false;
                }
                catch (Exception exception1)
                {
                    // Non-SQL failures land here too, for example a FormatException from
                    // Convert.ToInt32 when the text before the first dot is not a number.
                    uncompatibleDB = string.Format(LocalizedResources.ResourceText020(), serverName, exception1.Message);
                    return false;
                }
                Cursor.Current = oldcursor;

                // True means only that the connection opened and the query ran; no minimum version
                // is enforced here.
                return true;
            }
        }

        /// <summary>
        /// This function checks database version before save product changes
        /// </summary>
        /// <param name="ProductId">Product identifier</param>
        /// <param name="ProductName">Product Name</param>
        /// <param name="server">MS SQL server</param>
        /// <param name="databaseName">MS SQL database to connect</param>
        /// <param name="username">User name to connect to MS SQL</param>
        /// <param name="password">User password to connect to MS SQL</param>
        /// <param name="bIntegrated">Integrated security state</param>
        /// <Returns>Indicates if check DB version action before save product changes is successfull or not</Returns>>
        ///
        public static bool CheckDBVersionBeforeSaveProductChanges(int ProductId, string ProductName, string server,
            string databaseName, string username, string password, bool bIntegrated)
        {
            // All three preconditions must hold: a server, a database, and either integrated
            // security or a user name. If any fails, the method falls through to the final false
            // without touching uncompatibleDB or the buffers.
            if (!string.IsNullOrEmpty(server))
            {
                if (!string.IsNullOrEmpty(databaseName))
                {
                    if (bIntegrated || !string.IsNullOrEmpty(username))
                    {
                        // The arguments are copied to the static buffers before any connection is
                        // tried; CheckDBStructure later reads the database, server and product id
                        // from them, and CreateDBStructure(conn) reads the product name.
                        serverNameBuffer = server;
                        dbNameBuffer = databaseName;
                        userPassBuffer = password;
                        userNameBuffer = username;
                        isIntegrateBuffer = bIntegrated;
                        productNameBuffer = ProductName;
                        productIdBuffer = ProductId;
                        uncompatibleDB = string.Empty;

                        string connectionString = "Data Source=" + server + ";";

                        // Despite its name this string targets the product database itself through
                        // Initial Catalog; it is used for the second connection and handed on to
                        // CheckDBCompability.
                        string masterConnectionString = connectionString + "Initial Catalog=" + databaseName + ";";
                        if (bIntegrated)
                        {
                            masterConnectionString += "Integrated Security=SSPI;";
                        }
                        else
                        {
                            masterConnectionString = masterConnectionString + "User ID=" + username + ";Password=" +
                                                     password + ";";
                        }

                        Cursor oldcursor = Cursor.Current;
                        Cursor myCursor = Cursors.WaitCursor;
                        Cursor.Current = myCursor;

                        SqlConnection masterCon = null;

                        try
                        {
                            // The first connection omits Initial Catalog, so it opens the login's
                            // default database and can query sys.databases even when the product
                            // database is missing.
                            string promCs = "Data Source=" + serverNameBuffer + ";";

                            if (isIntegrateBuffer)
                            {
                                promCs += "Integrated Security=SSPI;";
                            }
                            else
                            {
                                promCs = promCs + "User ID=" + userNameBuffer + ";Password=" + userPassBuffer + ";";
                            }
                            masterCon = new SqlConnection(promCs);

                            masterCon.Open();
                        }
                        catch (SqlException exception)
                        {
                            uncompatibleDB = string.Format(LocalizedResources.ResourceText020(), serverNameBuffer,
                                exception.Message);
                            Trace.TraceError(string.Format(StringLookup.hg(284485024), exception.ToString()));
                            Cursor.Current = oldcursor;
                            return false;
                        }

                        SqlCommand comm = masterCon.CreateCommand();
                        comm.CommandText =
                            @"SELECT name FROM sys.databases WHERE name = @name";
                        comm.Parameters.AddWithValue("@name", dbNameBuffer);
                        SqlDataReader rdr = comm.ExecuteReader();
                        // Only the presence of a row matters; the name goes in as a parameter, so
                        // it is matched as a value.
                        bool truehAS = rdr.HasRows;
                        rdr.Close();
                        masterCon.Close();

                        // A database that does not exist yet passes the check, and
                        // CheckDBCompability is never reached.
                        if (!truehAS)
                        {
                            Cursor.Current = oldcursor;
                            return true;
                        }

                        try
                        {
                            // The second connection goes into the product database itself; its
                            // failure message uses the server argument, which holds the same text
                            // as the buffer here.
                            masterCon = new SqlConnection(masterConnectionString);

                            masterCon.Open();
                        }
                        catch (SqlException exception)
                        {
                            uncompatibleDB = string.Format(LocalizedResources.ResourceText020(), server,
                                exception.Message);
                            Cursor.Current = oldcursor;
                            Trace.TraceError(string.Format(StringLookup.hg(284485024), exception.ToString()));
                            return false;
                        }

                        SqlCommand command = masterCon.CreateCommand();
                        // The query text comes from the lookup table; each returned row must
                        // supply at least two columns, read by position.
                        command.CommandText = StringLookup.hg(284484931);
                        SqlDataReader reader = command.ExecuteReader();
                        // An empty result counts as compatible and skips CheckDBCompability
                        // entirely.
                        if (!reader.HasRows)
                        {
                            reader.Close();
                            masterCon.Close();
                            return true;
                        }
                        bool ok = false;
                        while (reader.Read())
                        {
                            object obj2 = reader.GetValue(0);
                            object obj3 = reader.GetValue(1);
                            // Each row's two values are joined with three looked-up fragments and
                            // compared ordinally, case included, with one looked-up target string;
                            // the first matching row ends the loop.
                            if (StringLookup.hg(284468670) + Convert.ToString(obj2) + StringLookup.hg(284485336) +
                                Convert.ToString(obj3) + StringLookup.hg(284484164) == StringLookup.hg(284485330))
                            {
                                ok = true;
                                break;
                            }
                        }
                        // When no row matches, the localized incompatibility message names the
                        // database and the product.
                        if (!ok)
                        {
                            uncompatibleDB = string.Format(LocalizedResources.ResourceText050(), databaseName,
                                productNameBuffer);
                            return false;
                        }
                        reader.Close();
                        masterCon.Close();
                        Cursor.Current = oldcursor;
                        // Both connections opened above are closed by now; the two-argument
                        // CheckDBCompability opens its own from the database connection string and
                        // applies a needed structure version of 1.
                        return CheckDBCompability(masterConnectionString, ProductId);
                    }
                }
            }
            // Reached only when one of the three preconditions fails.
            return false;
        }


        /// <summary>
        /// This function moves database settings from old 'ProductName' key to new 'ProductName\Version' key
        /// </summary>
        /// <param name="productName">Product Name</param>
        /// 
        public static void MoveDbSettings(string productName)
        {
            // Uses HKEY_LOCAL_MACHINE as the root; the overload below accepts any hive.
            MoveDbSettings(Registry.LocalMachine, productName);
        }


        /// <summary>
        /// This function moves database settings from old 'ProductName' key to new 'ProductName\Version' key
        /// </summary>
        /// <param name="root">Registry Root</param>
        /// <param name="productName">Product Name</param>
        /// 
        public static void MoveDbSettings(RegistryKey root, string productName)
        {
            string tmpVal;
            // Registry names are case-insensitive, so this opens the same key as the "Ellavan"
            // spelling used elsewhere. Each subkey of it is treated as a version to move.
            RegistryKey keyTo = root.OpenSubKey(string.Format(@"SOFTWARE\EllaVan\{0}", productName));
            if (keyTo == null)
            {
                return; // if old key isn't created - nothing to do .
            }
            // moving data from 'oldSubKeyName' to new 'newSubKeyName'
            foreach (var version in keyTo.GetSubKeyNames())
            {
                try
                {
                    // The formatted "Software\...\{product}\{version}" string goes through the
                    // (path, baseKey) overload, so it becomes {0} of the Database-subkey pattern,
                    // and that key is opened or created for writing under the platform-chosen
                    // branch of root.
                    RegistryKey newKey =
                        GetOrCreateWorkedRegistryKey(string.Format(@"Software\Ellavan\{0}\{1}", productName, version),
                            root);

                    // For every version name other than the looked-up one, both target and source
                    // descend into a child key carrying the looked-up name; OpenSubKey returns
                    // null when that child is missing, and the check below then skips the version.
                    if (!version.Equals(StringLookup.hg(284481029)))
                    {
                        newKey = newKey.OpenSubKey(StringLookup.hg(284481029));
                    }
                    RegistryKey baseKey = keyTo.OpenSubKey(version);
                    if (baseKey != null && !version.Equals(StringLookup.hg(284481029)))
                    {
                        baseKey = baseKey.OpenSubKey(StringLookup.hg(284481029));
                    }
                    // Nothing is written unless both keys were found.
                    if (newKey != null && baseKey != null)
                    {
                        // Each value is read with ToString, so a missing value raises
                        // NullReferenceException and ends this version at the catch, while values
                        // written before it stay. Flag values are stored as DWord after
                        // Convert.ToInt32, and the rest as strings.
                        tmpVal = baseKey.GetValue("AREnabled").ToString();
                        newKey.SetValue("AREnabled", Convert.ToInt32(tmpVal), RegistryValueKind.DWord);

                        tmpVal = baseKey.GetValue("ShowDbConfigureDialog").ToString();
                        newKey.SetValue("ShowDbConfigureDialog", Convert.ToInt32(tmpVal), RegistryValueKind.DWord);

                        tmpVal = baseKey.GetValue("Server").ToString();
                        newKey.SetValue("Server", tmpVal);

                        tmpVal = baseKey.GetValue("Database").ToString();
                        newKey.SetValue("Database", tmpVal);

                        tmpVal = baseKey.GetValue("UserName").ToString();
                        newKey.SetValue("UserName", tmpVal);

                        // The password text is copied as stored, without going through
                        // AD_Utils.DecodeString.
                        tmpVal = baseKey.GetValue("Password").ToString();
                        newKey.SetValue("Password", tmpVal);

                        tmpVal = baseKey.GetValue("IntegratedSecurity").ToString();
                        newKey.SetValue("IntegratedSecurity", Convert.ToInt32(tmpVal), RegistryValueKind.DWord);

                        tmpVal = baseKey.GetValue("ReportServer").ToString();
                        newKey.SetValue("ReportServer", tmpVal);

                        tmpVal = baseKey.GetValue("ReportManager").ToString();
                        newKey.SetValue("ReportManager", tmpVal);
                    }
                }
                catch (Exception)
                {
                    // Any failure for one version, from a missing value to a denied write, moves
                    // on to the next version name.
                    continue;
                }
            }
        }


        /// <summary>
        /// Opens or creates the product key for a short product name and product argument; both
        /// patterns are filled the same way and the selector below picks one.
        /// </summary>
        public static RegistryKey GetOrCreateWorkedRegistryKey(string shortProductName, string m_Product,

            RegistryKey baseKey)
        {
            string pattern32 = string.Format(hpatternBase32, shortProductName, m_Product);
            string pattern64 = string.Format(hpatternBase, shortProductName, m_Product);
            return GetOrCreateWorkedRegistryKey(baseKey, pattern32, pattern64);
        }


        /// <summary>
        /// Same as the overload above with HKEY_LOCAL_MACHINE as the base.
        /// </summary>
        public static RegistryKey GetOrCreateWorkedRegistryKey(string shortProductName, string m_Product)
        {
            return GetOrCreateWorkedRegistryKey(shortProductName, m_Product, Registry.LocalMachine);
        }


        /// <summary>
        /// Fills the Database-subkey patterns with path and opens or creates that key.
        /// </summary>
        public static RegistryKey GetOrCreateWorkedRegistryKey(string path, RegistryKey baseKey)
        {
            string pattern32 = string.Format(hsubKeyDBBase32, path);
            string pattern64 = string.Format(hsubKeyDBBase, path);
            return GetOrCreateWorkedRegistryKey(baseKey, pattern32, pattern64);
        }


        /// <summary>
        /// X86 and any other platform value use pattern32; X64 uses pattern64 only when IntPtr.Size
        /// is 8, meaning a 64-bit process, and pattern32 for a 32-bit one. CreateSubKey returns the
        /// existing key or makes it, opened for writing, and throws when the caller lacks write
        /// access to that part of baseKey.
        /// </summary>
        public static RegistryKey GetOrCreateWorkedRegistryKey(RegistryKey baseKey, string pattern32, string pattern64)
        {
            RegistryKey regKey = null;
            if (hPlatform == OSBits.Platform.X86)
                regKey = baseKey.CreateSubKey(pattern32, RegistryKeyPermissionCheck.ReadWriteSubTree);
            else if (hPlatform == OSBits.Platform.X64)
            {
                if (IntPtr.Size == 8)
                    regKey = baseKey.CreateSubKey(pattern64, RegistryKeyPermissionCheck.ReadWriteSubTree);
                else
                    regKey = baseKey.CreateSubKey(pattern32, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else
                regKey = baseKey.CreateSubKey(pattern32, RegistryKeyPermissionCheck.ReadWriteSubTree);

            return regKey;
        }


        /// <summary>
        /// Read-side twin of the create overload: it opens the product key under HKEY_LOCAL_MACHINE
        /// and returns null when the key is missing.
        /// </summary>
        public static RegistryKey GetWorkedRegistryKey(string shortProductName, string m_Product, bool writable)
        {
            string pattern32 = string.Format(hpatternBase32, shortProductName, m_Product);
            string pattern64 = string.Format(hpatternBase, shortProductName, m_Product);
            return GetWorkedRegistryKey(Registry.LocalMachine, pattern32, pattern64, writable);
        }


        /// <summary>
        /// Follows the same platform and bitness rule as GetOrCreateWorkedRegistryKey, but
        /// OpenSubKey creates nothing; writable decides whether the returned key accepts SetValue.
        /// </summary>
        public static RegistryKey GetWorkedRegistryKey(RegistryKey baseKey, string pattern32with2args,
            string pattern64with2args, bool writable)
        {
            RegistryKey regKey = null;
            if (hPlatform == OSBits.Platform.X86)
                regKey = baseKey.OpenSubKey(pattern32with2args, writable);
            else if (hPlatform == OSBits.Platform.X64)
            {
                if (IntPtr.Size == 8)
                    regKey = baseKey.OpenSubKey(pattern64with2args, writable);
                else
                    regKey = baseKey.OpenSubKey(pattern32with2args, writable);
            }
            else
                regKey = baseKey.OpenSubKey(pattern32with2args, writable);
            return regKey;
        }


        /// <summary>
        /// Opens the Database subkey for path, or returns null when it does not exist.
        /// </summary>
        public static RegistryKey GetWorkedRegistryKey(string path, RegistryKey baseKey, bool writable)
        {
            string pattern32 = string.Format(hsubKeyDBBase32, path);
            string pattern64 = string.Format(hsubKeyDBBase, path);
            return GetWorkedRegistryKey(baseKey, pattern32, pattern64, writable);
        }


        /// <summary>
        /// this function checks database version before save product changes
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">PRoduct Name</param>
        /// <param name="ProductId">Product ID</param>
        /// <Returns>Indicates if check is successfull or not</Returns>>
        public static bool CheckDBVersionBeforeSaveProductChanges(string product, string FullProductName, int ProductId)
        {
            // Getting  naming for opened product
            string shortProdName = GetShortProductName(FullProductName);
            // The full name is kept for CreateDBStructure(conn); the part before the first
            // backslash, if any, is used only in the incompatibility message.
            productNameBuffer = FullProductName;
            string prNameBuf = productNameBuffer;

            if (productNameBuffer.Contains(@"\"))
            {
                prNameBuf = prNameBuf.Split('\\')[0]; //use for common\srs
            }

            // The product key must already exist; if it does not, the method traces and returns
            // false with uncompatibleDB left as it was.
            if (GetWorkedRegistryKey(shortProdName, product, false) == null)
            {
                Trace.TraceError("Product " + shortProdName + @"\" + product);
                return false;
            }

            try
            {
                // Reads the settings from the registry and writes server, database, user, decoded
                // password and integrated flag straight into the static buffers through the ref
                // parameters. An empty result means the key lacked a server, a database, or both a
                // user name and integrated security.
                string masterConnectionStrint = GetDBConnectString(product, FullProductName, ref serverNameBuffer,
                    ref dbNameBuffer, ref userNameBuffer, ref userPassBuffer,
                    ref isIntegrateBuffer);
                if (!string.IsNullOrEmpty(masterConnectionStrint))
                {
                    Cursor oldcursor = Cursor.Current;
                    Cursor myCursor = Cursors.WaitCursor;
                    Cursor.Current = myCursor;

                    SqlConnection masterCon = null;

                    try
                    {
                        // Builds a server-level connection without Initial Catalog from the
                        // buffers just filled.
                        string promCs = "Data Source=" + serverNameBuffer + ";";

                        if (isIntegrateBuffer)
                        {
                            promCs += "Integrated Security=SSPI;";
                        }
                        else
                        {
                            promCs = promCs + "User ID=" + userNameBuffer + ";Password=" + userPassBuffer + ";";
                        }
                        masterCon = new SqlConnection(promCs);

                        masterCon.Open();
                    }
                    catch (SqlException exception)
                    {
                        uncompatibleDB = string.Format(LocalizedResources.ResourceText020(), serverNameBuffer,
                            exception.Message);
                        Cursor.Current = oldcursor;
                        return false;
                    }

                    SqlCommand comm = masterCon.CreateCommand();
                    comm.CommandText =
                        @"SELECT name FROM sys.databases WHERE name = @name";
                    // A null buffer is looked up as an empty name, which matches no database.
                    comm.Parameters.AddWithValue("@name", dbNameBuffer ?? string.Empty);
                    SqlDataReader rdr = comm.ExecuteReader();
                    bool truehAS = rdr.HasRows;
                    rdr.Close();
                    masterCon.Close();

                    // A database that does not exist yet is reported as compatible.
                    if (!truehAS)
                    {
                        Cursor.Current = oldcursor;
                        return true;
                    }

                    try
                    {
                        // Now connects into the product database with the full string from
                        // GetDBConnectString, including any Connection Timeout it added.
                        masterCon = new SqlConnection(masterConnectionStrint);

                        masterCon.Open();
                    }
                    catch (SqlException exception)
                    {
                        uncompatibleDB = string.Format(LocalizedResources.ResourceText020(), serverNameBuffer,
                            exception.Message);
                        Cursor.Current = oldcursor;
                        return false;
                    }

                    SqlCommand command = masterCon.CreateCommand();
                    // Uses the same looked-up query and row test as the seven-argument overload;
                    // an empty result returns true without CheckDBCompability.
                    command.CommandText = StringLookup.hg(284484931);
                    SqlDataReader reader = command.ExecuteReader();
                    if (!reader.HasRows)
                    {
                        reader.Close();
                        masterCon.Close();
                        return true;
                    }
                    bool ok = false;
                    while (reader.Read())
                    {
                        object obj2 = reader.GetValue(0);
                        object obj3 = reader.GetValue(1);
                        if (StringLookup.hg(284468670) + Convert.ToString(obj2) + StringLookup.hg(284485336) +
                            Convert.ToString(obj3) + StringLookup.hg(284484164) == StringLookup.hg(284485330))
                        {
                            ok = true;
                            break;
                        }
                    }
                    if (!ok)
                    {
                        // The message names the database read from the registry and the product
                        // name cut at its first backslash.
                        uncompatibleDB = string.Format(LocalizedResources.ResourceText050(), dbNameBuffer, prNameBuf);
                        return false;
                    }
                    reader.Close();
                    masterCon.Close();
                    Cursor.Current = oldcursor;
                    // productIdBuffer is not assigned in this overload, so CheckDBStructure's
                    // product-6 test sees the value stored by the last seven-argument call, or 0
                    // if there was none.
                    return CheckDBCompability(masterConnectionStrint, ProductId);
                }
                // Reached when GetDBConnectString returned an empty string.
                uncompatibleDB = LocalizedResources.ResourceText053();
                Trace.TraceWarning("failed to open regkey to read DB properties: " + product + @"\" + FullProductName);
                return false;
            }
            catch (Exception ex)
            {
                // Any other exception, such as a failure of the sys.databases query, ends here
                // with its raw message in uncompatibleDB.
                uncompatibleDB = ex.Message;
                Trace.TraceError("Error reading DB properties: " + ex.Message);
                Trace.TraceError("Stack trace: " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// this function checks database version before save product changes
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">PRoduct Name</param>
        /// <param name="ProductId">Product ID</param>
        /// <param name="NeededDBVersion">Version of DB needed</param>
        /// <Returns>Indicates if check is successfull or not</Returns>>
        public static bool CheckDBVersionBeforeSaveProductChanges(string product, string FullProductName, int ProductId,
            int NeededDBVersion)
        {
            // Getting  naming for opened product
            string shortProdName = GetShortProductName(FullProductName);
            // Follows the same flow as the three-argument overload; only the final call differs,
            // passing NeededDBVersion so CheckDBStructure compares against it instead of 1.
            productNameBuffer = FullProductName;
            string prNameBuf = productNameBuffer;

            if (productNameBuffer.Contains(@"\"))
            {
                prNameBuf = prNameBuf.Split('\\')[0]; //use for common\srs
            }

            if (GetWorkedRegistryKey(shortProdName, product, false) == null)
            {
                Trace.TraceError("Product " + shortProdName + @"\" + product);
                return false;
            }

            try
            {
                string masterConnectionStrint = GetDBConnectString(product, FullProductName, ref serverNameBuffer,
                    ref dbNameBuffer, ref userNameBuffer, ref userPassBuffer,
                    ref isIntegrateBuffer);
                // An empty connection string skips straight to the registry-failure message below.
                if (!string.IsNullOrEmpty(masterConnectionStrint))
                {
                    Cursor oldcursor = Cursor.Current;
                    Cursor myCursor = Cursors.WaitCursor;
                    Cursor.Current = myCursor;

                    SqlConnection masterCon = null;

                    try
                    {
                        string promCs = "Data Source=" + serverNameBuffer + ";";

                        if (isIntegrateBuffer)
                        {
                            promCs += "Integrated Security=SSPI;";
                        }
                        else
                        {
                            promCs = promCs + "User ID=" + userNameBuffer + ";Password=" + userPassBuffer + ";";
                        }
                        masterCon = new SqlConnection(promCs);

                        masterCon.Open();
                    }
                    catch (SqlException exception)
                    {
                        uncompatibleDB = string.Format(LocalizedResources.ResourceText020(), serverNameBuffer,
                            exception.Message);
                        Cursor.Current = oldcursor;
                        return false;
                    }

                    SqlCommand comm = masterCon.CreateCommand();
                    comm.CommandText =
                        @"SELECT name FROM sys.databases WHERE name = @name";
                    comm.Parameters.AddWithValue("@name", dbNameBuffer ?? string.Empty);
                    SqlDataReader rdr = comm.ExecuteReader();
                    bool truehAS = rdr.HasRows;
                    rdr.Close();
                    masterCon.Close();

                    // A missing database passes without any version check, whatever
                    // NeededDBVersion is.
                    if (!truehAS)
                    {
                        Cursor.Current = oldcursor;
                        return true;
                    }

                    try
                    {
                        masterCon = new SqlConnection(masterConnectionStrint);

                        masterCon.Open();
                    }
                    catch (SqlException exception)
                    {
                        uncompatibleDB = string.Format(LocalizedResources.ResourceText020(), serverNameBuffer,
                            exception.Message);
                        Cursor.Current = oldcursor;
                        return false;
                    }

                    SqlCommand command = masterCon.CreateCommand();
                    command.CommandText = StringLookup.hg(284484931);
                    SqlDataReader reader = command.ExecuteReader();
                    if (!reader.HasRows)
                    {
                        reader.Close();
                        masterCon.Close();
                        return true;
                    }
                    bool ok = false;
                    while (reader.Read())
                    {
                        object obj2 = reader.GetValue(0);
                        object obj3 = reader.GetValue(1);
                        if (StringLookup.hg(284468670) + Convert.ToString(obj2) + StringLookup.hg(284485336) +
                            Convert.ToString(obj3) + StringLookup.hg(284484164) == StringLookup.hg(284485330))
                        {
                            ok = true;
                            break;
                        }
                    }
                    if (!ok)
                    {
                        // The message is formatted from ResourceText050 with the database from the
                        // registry and the trimmed product name.
                        uncompatibleDB = string.Format(LocalizedResources.ResourceText050(), dbNameBuffer, prNameBuf);
                        return false;
                    }
                    reader.Close();
                    masterCon.Close();
                    Cursor.Current = oldcursor;
                    // The three-argument CheckDBCompability carries NeededDBVersion through to its
                    // final CheckDBStructure call.
                    return CheckDBCompability(masterConnectionStrint, ProductId, NeededDBVersion);
                }
                uncompatibleDB = LocalizedResources.ResourceText053();
                Trace.TraceWarning("failed to open regkey to read DB properties: " + product + @"\" + FullProductName);
                return false;
            }
            catch (Exception ex)
            {
                uncompatibleDB = ex.Message;
                Trace.TraceError("Error reading DB properties: " + ex.Message);
                Trace.TraceError("Stack trace: " + ex.StackTrace);
                return false;
            }
        }

        #endregion



        #region Private and Protected DB compability methods


        /// <summary>
        /// This function checks databse compability- create all tables in there or not
        /// </summary>
        /// <param name="masterConnectionStrint">SQL connection string</param>
        /// <param name="ProductId">Product Identifier</param>
        /// <param name="NeededDBVersion">Needed Database version</param>
        /// <returns>True if all tables created</returns>
        private static bool CheckDBCompability(string masterConnectionStrint, int ProductId, int NeededDBVersion)
        {
            // Decides compatibility from the DBVersion rows of the product database, then checks
            // the structure version; the open is not wrapped, so a connection failure propagates
            // to the caller.
            Cursor oldcursor = Cursor.Current;
            Cursor myCursor = Cursors.WaitCursor;
            Cursor.Current = myCursor;

            SqlConnection masterCon = new SqlConnection(masterConnectionStrint);

            masterCon.Open();

            bool dbOpenResult;

            SqlDataReader dbOpenResultReader;
            List<int> integerValues;
            int i;
            List<string> stringListOfValues;
            object intObj, strObj;
            int min;
            bool showAlert;
            int minId;
            // Kept aside for the final CheckDBStructure call.
            int oldDbOpenResult = NeededDBVersion;

            dbOpenResult = false;
            SqlCommand commandDbOpenResult = masterCon.CreateCommand();

            // Rows for product ids 3, 7 and 8 are left out, so they never appear in the lists
            // built below.
            commandDbOpenResult.CommandText = @"SELECT DBVersion, ProductName FROM DBVersion
WHERE ProductId != 3
AND ProductId != 7
AND ProductId != 8";
            dbOpenResultReader = commandDbOpenResult.ExecuteReader();

            if (dbOpenResultReader == null)
            {
                dbOpenResult = false;
            }
            else
            {
                // With no remaining rows there is nothing to conflict with, and the check goes
                // straight to CheckDBStructure.
                if (dbOpenResultReader.HasRows)
                {
                    integerValues = new List<int>();
                    stringListOfValues = new List<string>();
                    while (dbOpenResultReader.Read())
                    {
                        intObj = null; // gets number of version
                        strObj = null; // gets name of product(es) - 1 or many
                        intObj = dbOpenResultReader.GetValue(0);
                        strObj = dbOpenResultReader.GetValue(1);
                        // GetValue returns DBNull, not null, for a NULL column, so both tests pass
                        // for every row and the two lists stay index-aligned; a NULL DBVersion
                        // would make Convert.ToInt32 throw.
                        if (intObj != null)
                        {
                            integerValues.Add(Convert.ToInt32(intObj));
                        }
                        if (strObj != null)
                        {
                            stringListOfValues.Add(Convert.ToString(strObj));
                        }
                    }

                    showAlert = false; // Flag for showing or not alert
                    i = -1;

                    // In this overload a row with value 1 lets only products 3 and 7 pass at once;
                    // the two-argument overload tests the values differently.
                    if (integerValues.Contains(1) && (ProductId == 3 || ProductId == 7))
                    {
                        dbOpenResult = true;
                        masterCon.Close();
                        Cursor.Current = oldcursor;
                    }
                    else if (integerValues.Contains(ProductId))
                    {
                        // Product 1 passes with no further test.
                        if (ProductId - 1 == 0)
                        {
                            masterCon.Close();
                            Cursor.Current = oldcursor;
                            dbOpenResult = true;
                        }
                        else
                        {
                            // Looks for a row with value 1 while the product is neither 3 nor 7; i
                            // ends at that row's index so its product name goes in the message.
                            // For example, values [2, 1] with ProductId 2 stop at index 1 and fail
                            // with the second row's name.
                            foreach (int x in integerValues)
                            {
                                i++;
                                //If other product's DB version is less then Product version to open and they aren't spec ones
                                if ((x < ProductId) && (x == 1) && (ProductId != 3) &&
                                    (ProductId != 7))
                                {
                                    showAlert = true;
                                    break;
                                }
                            }

                            if (showAlert)
                            {
                                uncompatibleDB = string.Format(LocalizedResources.ResourceText059(),
                                    stringListOfValues[i]);
                                masterCon.Close();
                                Cursor.Current = oldcursor;
                                dbOpenResult = false;
                            }
                            else
                            {
                                masterCon.Close();
                                Cursor.Current = oldcursor;
                                dbOpenResult = true;
                            }
                        }
                    }
                    else
                    {
                        min = integerValues[0];
                        minId = -1;
                        //Find lowest id
                        foreach (int x in integerValues)
                        {
                            minId++;
                            if (min >= x)
                            {
                                i = minId;
                                min = x;
                            }
                        }

                        uncompatibleDB = string.Format(LocalizedResources.ResourceText059(), stringListOfValues[i]);
                        masterCon.Close();
                        Cursor.Current = oldcursor;
                        dbOpenResult = false;
                    }
                }
                else
                {
                    masterCon.Close();
                    Cursor.Current = oldcursor;
                    dbOpenResult = true;
                }
            }

            // Each passing branch closed masterCon first, which matters because CheckDBStructure
            // opens the same connection again.
            if (dbOpenResult)
            {
                dbOpenResult = CheckDBStructure(oldDbOpenResult, masterCon);
            }

            masterCon.Close();
            Cursor.Current = oldcursor;

            return dbOpenResult;
        }


        /// <summary>
        /// Builds the default database name for a product
        /// </summary>
        /// <param name="productCode">Product code</param>
        /// <returns>Default database name</returns>
        public static string GetProviderDefaultDatabaseName(string productCode)
        {
            // When the code lacks the looked-up prefix (compared case-insensitively), the
            // "EllaVan" prefix is added. Spaces then become underscores. For example, "My App"
            // becomes "EllaVanMy_App".
            if (!productCode.StartsWith(StringLookup.hg(284489981), StringComparison.OrdinalIgnoreCase))
            {
                productCode = @"EllaVan" + productCode;
            }
            productCode = productCode.Replace(' ', '_');
            return productCode;
        }


        /// <summary>
        /// This function checks databse compability- create all tables in there or not
        /// </summary>
        /// <param name="masterConnectionStrint">SQL connection string</param>
        /// <param name="ProductId">Product Identifier</param>
        /// <returns>True if all tables created</returns>
        private static bool CheckDBCompability(string masterConnectionStrint, int ProductId)
        {
            // Takes the same steps as the three-argument overload with a fixed needed structure
            // version of 1; only the first pass test differs.
            Cursor oldcursor = Cursor.Current;
            Cursor myCursor = Cursors.WaitCursor;
            Cursor.Current = myCursor;

            SqlConnection masterCon = new SqlConnection(masterConnectionStrint);

            masterCon.Open();

            bool dbOpenResult;

            SqlDataReader dbOpenResultReader;
            List<int> integerValues;
            int i;
            List<string> stringListOfValues;
            object intObj, strObj;
            int min;
            bool showAlert;
            int minId;
            int oldDbOpenResult = 1;

            dbOpenResult = false;
            SqlCommand commandDbOpenResult = masterCon.CreateCommand();

            commandDbOpenResult.CommandText = @"SELECT DBVersion, ProductName FROM DBVersion
WHERE ProductId != 3
AND ProductId != 7
AND ProductId != 8";
            dbOpenResultReader = commandDbOpenResult.ExecuteReader();

            if (dbOpenResultReader == null)
            {
                dbOpenResult = false;
            }
            else
            {
                if (dbOpenResultReader.HasRows)
                {
                    integerValues = new List<int>();
                    stringListOfValues = new List<string>();
                    while (dbOpenResultReader.Read())
                    {
                        intObj = null; // gets number of version
                        strObj = null; // gets name of product(es) - 1 or many
                        intObj = dbOpenResultReader.GetValue(0);
                        strObj = dbOpenResultReader.GetValue(1);
                        if (intObj != null)
                        {
                            integerValues.Add(Convert.ToInt32(intObj));
                        }
                        if (strObj != null)
                        {
                            stringListOfValues.Add(Convert.ToString(strObj));
                        }
                    }

                    showAlert = false; // Flag for showing or not alert
                    i = -1;

                    // Here any row whose value is 1, 3 or 7 passes regardless of the product being
                    // checked. For example, values [2, 5] with ProductId 5 pass through the next
                    // branch, while [2, 4] with ProductId 5 fail and name the first row.
                    if (integerValues.Exists(version => version == 1 || version == 3 || version == 7))
                    {
                        dbOpenResult = true;
                        masterCon.Close();
                        Cursor.Current = oldcursor;
                    }
                    else if (integerValues.Contains(ProductId))
                    {
                        if (ProductId - 1 == 0)
                        {
                            masterCon.Close();
                            Cursor.Current = oldcursor;
                            dbOpenResult = true;
                        }
                        else
                        {
                            foreach (int x in integerValues)
                            {
                                i++;
                                //If other product's DB version is less then Product version to open and they aren't spec ones
                                if ((x < ProductId) && (x == 1) && (ProductId != 3) && (ProductId != 7))
                                {
                                    showAlert = true;
                                    break;
                                }
                            }

                            if (showAlert)
                            {
                                uncompatibleDB = string.Format(LocalizedResources.ResourceText059(),
                                    stringListOfValues[i]);
                                masterCon.Close();
                                Cursor.Current = oldcursor;
                                dbOpenResult = false;
                            }
                            else
                            {
                                masterCon.Close();
                                Cursor.Current = oldcursor;
                                dbOpenResult = true;
                            }
                        }
                    }
                    else
                    {
                        // Ties again resolve to the last of the lowest rows.
                        min = integerValues[0];
                        minId = -1;
                        //Find lowest id
                        foreach (int x in integerValues)
                        {
                            minId++;
                            if (min >= x)
                            {
                                i = minId;
                                min = x;
                            }
                        }

                        uncompatibleDB = string.Format(LocalizedResources.ResourceText059(), stringListOfValues[i]);
                        masterCon.Close();
                        Cursor.Current = oldcursor;
                        dbOpenResult = false;
                    }
                }
                else
                {
                    masterCon.Close();
                    Cursor.Current = oldcursor;
                    dbOpenResult = true;
                }
            }

            if (dbOpenResult)
            {
                // Compared against version 1, so any structure version of at least 1 passes.
                dbOpenResult = CheckDBStructure(oldDbOpenResult, masterCon);
            }

            masterCon.Close();
            Cursor.Current = oldcursor;

            return dbOpenResult;
        }


        /// <summary>
        /// This function compares Database version with MSSQL(requires parameter - actual version of DB) 
        /// </summary>
        /// <param name="NeededDBVersion">Needed Database version</param>
        /// <param name="masterCon">SQL Server connection</param>
        /// <returns>True or false: Db is compatible or not</returns>
        private static bool CheckDBStructure(int NeededDBVersion, SqlConnection masterCon)
        {
            // Expects the connection closed on entry; it opens it and runs a looked-up query whose
            // first row decides the result.
            masterCon.Open();
            SqlCommand query = masterCon.CreateCommand();
            query.CommandText = StringLookup.hg(284489971);
            SqlDataReader reader = query.ExecuteReader();
            if (reader == null)
            {
                uncompatibleDB = string.Format(LocalizedResources.ResourceText018(), "DBVersion", dbNameBuffer);
                masterCon.Close();
                return false;
            }

            // With rows, at least three columns are required. Only the first row is read: when its
            // first column is 0, the third column is the version, and any other first value leaves
            // dbVersion at 0.
            if (reader.HasRows)
            {
                int fieldCount = 0;
                fieldCount = reader.FieldCount;
                if (fieldCount >= 3)
                {
                    reader.Read();
                    object versionValue = null;
                    int dbVersion = 0;
                    if (Convert.ToInt32(reader.GetValue(0)) == 0)
                    {
                        versionValue = reader.GetValue(2);
                    }
                    if (versionValue != null)
                    {
                        dbVersion = Convert.ToInt32(versionValue);
                    }
                    // For example, a first row (0, x, 5) passes a needed version of 1 or 5 but
                    // fails 6, and a first row whose first column is 1 fails any needed version
                    // above 0.
                    if (dbVersion < NeededDBVersion)
                    {
                        uncompatibleDB = string.Format(LocalizedResources.ResourceText061(), dbNameBuffer,
                            serverNameBuffer);
                        masterCon.Close();
                        return false;
                    }
                    masterCon.Close();
                    return true;
                }
                // Fewer than three columns fail with only a trace of the count; uncompatibleDB is
                // not set on this path.
                Trace.TraceInformation(StringLookup.hg(284489893) + fieldCount.ToString());
                masterCon.Close();
                return false;
            }

            // An empty result passes only for product 6, read from the buffer set by the
            // seven-argument check; every other product gets the incompatibility message.
            if (productIdBuffer == 6)
            {
                return true;
            }
            uncompatibleDB = string.Format(LocalizedResources.ResourceText061(), dbNameBuffer, serverNameBuffer);
            masterCon.Close();
            return false;
        }


        /// <summary>
        /// Gets show database configure dialog state
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <returns>Show database configure dialog state</returns>
        public static int GetShowDBConfigureDialog(string product, string FullProductName)
        {
            // Returns the stored flag for the product key, creating the value or the whole key
            // with defaults when missing.
            string shortProdName = GetShortProductName(FullProductName);
            int res = 0;
            RegistryKey productKey = GetWorkedRegistryKey(shortProdName, product, false);
            if (productKey != null)
            {
                // Registry.SetValue takes the full key name, hive included, so it writes even
                // though productKey was opened read-only; a missing value defaults to 1, which is
                // also returned.
                if (productKey.GetValue("ShowDbConfigureDialog") == null)
                {
                    Registry.SetValue(productKey.Name, "ShowDbConfigureDialog", 1, RegistryValueKind.DWord);
                    res = 1;
                }
                else
                {
                    res = Convert.ToInt32(productKey.GetValue("ShowDbConfigureDialog"));
                }
            }
            else
            {
                try
                {
                    // With no key, the key is created with ShowDbConfigureDialog 1 and AREnabled
                    // 0, and 1 is returned; if creating or writing throws, the error is traced and
                    // 0 is returned.
                    productKey = GetOrCreateWorkedRegistryKey(shortProdName, product);
                    if (productKey != null)
                    {
                        Registry.SetValue(productKey.Name, "ShowDbConfigureDialog", 1, RegistryValueKind.DWord);
                        Registry.SetValue(productKey.Name, "AREnabled", 0, RegistryValueKind.DWord);
                        res = 1;
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError(StringLookup.hg(284489859) + ex.Message);
                    Trace.TraceError("Stack trace: " + ex.StackTrace);
                }
            }
            return res;
        }


        /// <summary>
        /// Sets show database configure dialog state
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <param name="value">State to set</param>
        public static void SetShowDBConfigureDialog(string product, string FullProductName, int value)
        {
            // Opens the key read-only just to find it, creating it if missing, and writes value as
            // a DWord by full name; exceptions from creating or writing reach the caller.
            string shortProdName = GetShortProductName(FullProductName);
            RegistryKey productKey = GetWorkedRegistryKey(shortProdName, product, false);
            if (productKey == null)
            {
                productKey = GetOrCreateWorkedRegistryKey(shortProdName, product);
            }
            Registry.SetValue(productKey.Name, "ShowDbConfigureDialog", value, RegistryValueKind.DWord);
        }


        /// <summary>
        /// Gets whether the database is on for the product
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <returns>True if the database is on</returns>
        public static bool GetAREnabled(string product, string FullProductName)
        {
            bool res = false;
            RegistryKey productKey = GetWorkedRegistryKey(GetShortProductName(FullProductName), product, false);
            if (productKey != null)
            {
                // A missing value reads as 0; any nonzero DWord means true.
                res = Convert.ToBoolean(productKey.GetValue("AREnabled", 0));
            }
            return res;
        }


        /// <summary>
        /// Gets MS SQL report server
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <returns>Report server name</returns>
        public static string GetDBReportServer(string product, string FullProductName)
        {
            string res = string.Empty;
            RegistryKey productKey = GetWorkedRegistryKey(GetShortProductName(FullProductName), product, false);
            if (productKey != null)
            {
                // A missing key or value gives an empty string, which GetReportsInfo treats as not
                // set.
                res = productKey.GetValue("ReportServer", string.Empty).ToString();
            }
            return res;
        }


        /// <summary>
        /// Gets MS SQL report manager
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <returns>Report manager</returns>
        public static string GetDBReportManager(string product, string FullProductName)
        {
            string res = string.Empty;
            RegistryKey productKey = GetWorkedRegistryKey(GetShortProductName(FullProductName), product, false);
            if (productKey != null)
            {
                // Same lookup for the ReportManager value, with the same empty-string default.
                res = productKey.GetValue("ReportManager", string.Empty).ToString();
            }
            return res;
        }


        /// <summary>
        /// Gets database connectins string
        /// </summary>
        /// <param name="product">Product name</param>
        /// <param name="FullProductName">Company name + Product name</param>
        /// <returns>DB connection string</returns>
        public static string GetDBConnectString(string product, string FullProductName)
        {
            // Gives the same result as the full overload, with the server, database and credential
            // outputs discarded.
            string server = string.Empty;
            string db = string.Empty;
            string uname = string.Empty;
            string pwd = string.Empty;
            bool bIntegrated = false;
            return GetDBConnectString(product, FullProductName, ref server, ref db, ref uname, ref pwd,
                ref bIntegrated);
        }


        /// <summary>
        /// Gets database connectins string for MASTER database
        /// </summary>
        /// <param name="product">Product name</param>
        /// <param name="FullProductName">Company name + Product name</param>
        /// <param name="server">Server name or IP address</param>
        /// <param name="db">Database name</param>
        /// <param name="uname">SQL user</param>
        /// <param name="pwd">SQL password</param>
        /// <param name="bIntegrated">Integrated security state</param>
        /// <param name="SecondsTimeOut"> seconds<14sec - defaults to 15 seconds</param>
        /// <returns>DB connection string for MASTER</returns>
        public static string GetDBConnectString(string product, string FullProductName, ref string server, ref string db,
            ref string uname, ref string pwd, ref bool bIntegrated, int SecondsTimeOut)
        {
            // Builds a connection string into the configured database from the product key and
            // fills the ref parameters along the way; they are set even when the string comes back
            // empty.
            string dbConnectString = string.Empty;
            RegistryKey productKey

                = GetWorkedRegistryKey(GetShortProductName(FullProductName), product,
                    false); //Operation on 32 on 64-bit OS
            if (productKey != null)
            {
                server = productKey.GetValue("Server", string.Empty).ToString();

                db = productKey.GetValue("Database", string.Empty).ToString();

                uname = productKey.GetValue("UserName", string.Empty).ToString();

                // The stored password text passes through AD_Utils.DecodeString before use.
                pwd = AD_Utils.DecodeString(productKey.GetValue("Password", string.Empty).ToString());

                // IntegratedSecurity defaults to 0 when absent; any nonzero value turns it on.
                bIntegrated = Convert.ToBoolean(productKey.GetValue("IntegratedSecurity", 0));

                try //Bug #217590, #217576, #217569, #217575, #217559, #217578
                {
                    // A caller timeout under 15 is replaced by a value read from the key, named by
                    // the lookup table and defaulting to 15, while text that does not parse as an
                    // int gives 15. A caller value of 20 is kept. A stored 30 gives 30, and a
                    // stored 5 gives 5, which later leaves the timeout out of the string.
                    if (SecondsTimeOut < 15)
                    {
                        if (!int.TryParse(productKey.GetValue(StringLookup.hg(284489829), 15).ToString(),
                                out SecondsTimeOut))
                            SecondsTimeOut = 15;
                    }
                }
                catch (Exception)

                {
                    // If reading the timeout throws, anything under 15 is raised to 15.
                    if (SecondsTimeOut < 15)
                        SecondsTimeOut = 15;
                }

                // The key is closed before the checks below.
                productKey.Close();
                // A string is built only with a server, a database, and either integrated security
                // or a user name; otherwise the result is empty.
                if (!string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(db))
                {
                    if (bIntegrated || !string.IsNullOrEmpty(uname))
                    {
                        // For server S, database D, integrated security and timeout 15 the result
                        // is "Data Source=S;Initial Catalog=D;Integrated Security=SSPI;Connection
                        // Timeout= 15;".
                        dbConnectString = "Data Source=" + server + ";" + "Initial Catalog=" + db + ";";
                        if (bIntegrated)
                        {
                            dbConnectString += "Integrated Security=SSPI;";
                        }
                        else
                        {
                            dbConnectString = dbConnectString + "User ID=" + uname + ";Password=" + pwd + ";";
                        }
                        // Timeouts under 15 are left out, so the client library's default applies.
                        if (SecondsTimeOut >= 15)
                        {
                            dbConnectString = dbConnectString + "Connection Timeout= " + SecondsTimeOut.ToString() +
                                              ";";
                        }
                        return dbConnectString;
                    }
                }
            }
            return dbConnectString;
        }


        /// <summary>
        /// Gets database connectins string for MASTER database
        /// </summary>
        /// <param name="product">Product name</param>
        /// <param name="FullProductName">Company name + Product name</param>
        /// <param name="server">Server name or IP address</param>
        /// <param name="db">Database name</param>
        /// <param name="uname">SQL user</param>
        /// <param name="pwd">SQL password</param>
        /// <param name="bIntegrated">Integrated security state</param>
        /// <returns>DB connection string for MASTER</returns>
        public static string GetDBConnectString(string product, string FullProductName, ref string server, ref string db,
            ref string uname, ref string pwd, ref bool bIntegrated)
        {
            // Passing 0 makes the full overload use the timeout stored in the key, or 15.
            return GetDBConnectString(product, FullProductName, ref server, ref db, ref uname, ref pwd, ref bIntegrated,
                0);
        }

        #endregion



        #region Private and protected tools methods


        /// <summary>
        /// Creates MS SQL database path
        /// </summary>
        /// <param name="product_name">Company name</param>
        /// <returns>Returns database path</returns>
        public static string GetPathForSQL(string product_name)
        {
            // Finds the folder holding the SQL script: the short product name, trimmed and cut at
            // its first backslash, selects a key under HKEY_LOCAL_MACHINE whose Path value is
            // used.
            string tmp = GetShortProductName(product_name).Trim();
            if (tmp.Contains(@"\"))
            {
                tmp = tmp.Split('\\')[0];
            }
            string str = string.Empty;
            // The plain path is tried first, whatever the platform.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ellavan\" + tmp);
            // The reference comparison holds when Path is absent, because GetValue then returns
            // the same string.Empty object passed as its default; a missing key or Path value
            // makes the Wow6432Node path the second try.
            if ((regKey == null) || ((regKey != null) && (regKey.GetValue("Path", string.Empty) == (object)string.Empty)))
            {
                regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Ellavan\" + tmp);
            }
            if (regKey != null)
            {
                str = regKey.GetValue("Path", string.Empty).ToString();
            }

            // Without a Path from either key, the folder of the entry assembly is used, then that
            // of the calling assembly, then that of the executing one, each only when the one
            // before is null.
            if (string.IsNullOrEmpty(str))
            {
                Assembly assembly = Assembly.GetEntryAssembly(); //Bug #42803
                if (assembly == null)
                {
                    assembly = Assembly.GetCallingAssembly();
                    if (assembly == null)
                    {
                        assembly = Assembly.GetExecutingAssembly();
                    }
                }
                str = Path.GetDirectoryName(assembly.Location);
            }

            // A backslash is appended in every case so the script name can be concatenated
            // directly.
            str += @"\";

            return str;
        }


        /// <summary>
        /// This function sets sql script name- in case if we have a few of them
        /// </summary>
        /// <param name="strScriptName">Sql script name (like a sqlDBSetup.sql)</param>
        public static void SetScriptName(String strScriptName)
        {
            // The name is static and shared, so it affects every later CreateDBStructure call and
            // the script path shown in CreateDB and CreateDB2 errors; until set, the looked-up
            // default from the field initializer is used.
            mScriptName = strScriptName;
        }

        /// <summary>
        /// Gets sql script name in case if we have a few of them
        /// </summary>
        /// <returns>Sql script name </returns>
        public static String GetScriptName()
        {
            return mScriptName;
        }


        /// <summary>
        /// Creates a new MS SQL DB with the script set by SetScriptName
        /// </summary>
        /// <param name="conn">MS SQL connection</param>
        /// 
        public static void CreateDBStructure(SqlConnection conn)
        {
            // Uses productNameBuffer as left by the last check overload; before any check has run
            // it is empty, and the script path then comes from the empty short name.
            CreateDBStructure(conn, productNameBuffer);
        }

        /// <summary>
        /// Creates a new MS SQL DB with setted script, passed as a paremeter.
        /// </summary>
        /// <param name="conn">MS SQL connection</param>
        /// <param name="productName">Product name.</param>
        /// 
        public static void CreateDBStructure(SqlConnection conn, string productName)
        {
            // The script file is read whole with the system default encoding and sent as one
            // command on the caller's connection and current database. Because it runs as a single
            // batch, it cannot contain GO separators, which only client tools understand.
            using (SqlCommand command = conn.CreateCommand())
            {
                using (StreamReader sr = new StreamReader(GetPathForSQL(productName) + GetScriptName(),
                    Encoding.Default))
                {
                    command.CommandText = sr.ReadToEnd();
                }
                // The script may run up to 180 seconds before the command times out.
                command.CommandTimeout = 180;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gets MS SQL server
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <returns>SQL server name</returns>
        public static string GetSQLServer(string product, string FullProductName)
        {
            // Returns the Server value of the product key, or an empty string when the key or
            // value is missing.
            string res = string.Empty;
            RegistryKey productKey = GetWorkedRegistryKey(GetShortProductName(FullProductName), product, false);
            if (productKey != null)
            {
                res = productKey.GetValue("Server", string.Empty).ToString();
            }

            return res;
        }


        /// <summary>
        /// Gets is ann selected SQL database is on
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <param name="setting_val">Is database ON or OFF</param>
        /// 
        public static void SetDB_Off(string product, string FullProductName, bool setting_val)
        {
            // Writes the AREnabled DWord: true stores 1 and false stores 0.
            string prodname = GetShortProductName(FullProductName);
            RegistryKey productKey = GetWorkedRegistryKey(prodname, product, false);
            int i_setting_val = 0;
            if (setting_val)
            {
                i_setting_val = 1;
            }
            // The first create is outside the try, so a failure there reaches the caller; the
            // second create and the write inside the try swallow any exception.
            if (productKey == null)
            {
                productKey = GetOrCreateWorkedRegistryKey(prodname, product);
            }
            if (productKey != null)
            {
                try
                {
                    productKey = GetOrCreateWorkedRegistryKey(prodname, product);
                    if (productKey != null)
                    {
                        Registry.SetValue(productKey.Name, "AREnabled", i_setting_val, RegistryValueKind.DWord);
                    }
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Gets MS SQL database
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <returns>SQL database name</returns>
        public static string GetSQLDatabase(string product, string FullProductName)
        {
            // Same lookup as GetSQLServer for the Database value.
            string res = string.Empty;
            RegistryKey productKey = GetWorkedRegistryKey(GetShortProductName(FullProductName), product, false);
            if (productKey != null)
            {
                res = productKey.GetValue("Database", string.Empty).ToString();
            }

            return res;
        }


        /// <summary>
        /// Gets short product name from full product name
        /// </summary>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <returns>Short product name</returns>
        public static string GetShortProductName(string FullProductName)
        {
            // Remove(0, 8) drops eight characters, one more than the seven-letter prefix tested,
            // so the character right after the prefix goes too: the prefix followed by " Monitor"
            // gives "Monitor". A name that is only the seven-letter prefix makes Remove throw
            // ArgumentOutOfRangeException.
            if (!string.IsNullOrEmpty(FullProductName))
            {
                // 8 is the length of "EllaVan". For example, "EllaVanMonitor" becomes "Monitor".
                // The match ignores case under the current culture, and other names are returned
                // unchanged.
                return FullProductName.StartsWith(@"EllaVan", StringComparison.CurrentCultureIgnoreCase)
                    ? FullProductName.Remove(0, 8)
                    : FullProductName;
            }
            // Null and empty names both give an empty string.
            return string.Empty;
        }


        /// <summary>
        /// Gets all DB product utilities keys
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="productName">Full product name(Company name + Product name)</param>
        /// <returns>Collection of a DB product keys</returns>
        public static string[] GetDatabaseSettingsKeys(string product, string productName)
        {
            // Returns the value names stored directly in the product key, not subkey names, or
            // null when the key is missing; GetReportsInfo2 walks this list.
            productName = GetShortProductName(productName);
            string[] res = null;
            RegistryKey productKey = GetWorkedRegistryKey(productName, product, false);
            if (productKey != null)
            {
                res = productKey.GetValueNames();
            }

            return res;
        }


        /// <summary>
        /// Gets DB Report info
        /// </summary>
        /// <param name="IsFullVersion">Is Full version or not</param>
        /// <param name="ProductName">Product Name</param>
        /// <param name="STR_COMM_VER">Community version string</param>
        /// <param name="SubProductName">Subproduct name</param>
        /// <returns>DB Report information</returns>
        public static string GetReportsInfo(bool IsFullVersion, string ProductName, string STR_COMM_VER,
            string SubProductName)
        {
            // Builds one localized HTML fragment about reports for the product, choosing among
            // three formats from the version flag, the AREnabled flag and which report URLs are
            // stored.
            string html = string.Empty;
            string sqlReportManager;
            bool sqlReportServerFlag = false, sqlReportManagerFlag = false, subprodFlag = false;
            sqlReportManager = string.Empty;
            string sqlReportServer = string.Empty;
            string prodName;
            string prNameBuf;
            prodName = string.Empty;

            // Links use only the part before the first backslash, with spaces turned into plus
            // signs; prNameBuf keeps the form without plus signs for the plain message.
            if (ProductName.Contains(@"\"))
            {
                prodName = ProductName.Split('\\')[0];
            }
            else
            {
                prodName = ProductName;
            }
            prNameBuf = prodName;

            prodName = prodName.Replace(' ', '+');
            string subProdName;
            subProdName = string.Empty;
            // All settings come from the key selected by the looked-up product constant and
            // ProductName; an empty value counts as not set.
            sqlReportServerFlag = GetDBReportServer(StringLookup.hg(284481029), ProductName) == string.Empty ? false : true;
            sqlReportManagerFlag = GetDBReportManager(StringLookup.hg(284481029), ProductName) == string.Empty ? false : true;
            subprodFlag = !string.IsNullOrEmpty(SubProductName);
            if (subprodFlag)
            {
                subProdName = SubProductName.Replace(' ', '+');
            }

            if (sqlReportServerFlag)
            {
                sqlReportServer = GetDBReportServer(StringLookup.hg(284481029), ProductName);
            }
            if (sqlReportManagerFlag)
            {
                sqlReportManager = GetDBReportManager(StringLookup.hg(284481029), ProductName);
            }

            // A non-full version always gets ResourceText097 with the community string, whatever
            // is stored.
            if (IsFullVersion)
            {
                if (GetAREnabled(StringLookup.hg(284481029), ProductName))
                {
                    // When both URLs are stored the report manager wins; the format receives the
                    // same URL twice around the product or subproduct name.
                    if (sqlReportServerFlag && sqlReportManagerFlag)
                    {
                        if (!subprodFlag)
                        {
                            html += string.Format(LocalizedResources.ResourceText098(),
                                sqlReportManager, prodName, sqlReportManager);
                        }
                        else
                        {
                            html += string.Format(LocalizedResources.ResourceText098(),
                                sqlReportManager, subProdName, sqlReportManager);
                        }
                    }
                    else
                    {
                        // Since the two flags are not both set here, exactly one of the three
                        // blocks below runs.
                        if (sqlReportManagerFlag && !sqlReportServerFlag)
                        {
                            if (!subprodFlag)
                            {
                                html += string.Format(LocalizedResources.ResourceText098(),
                                    sqlReportManager, prodName, sqlReportManager);
                            }
                            else
                            {
                                html += string.Format(LocalizedResources.ResourceText098(),
                                    sqlReportManager, subProdName, sqlReportManager);
                            }
                        }
                        if (!sqlReportManagerFlag && sqlReportServerFlag)
                        {
                            if (!subprodFlag)
                            {
                                html += string.Format(LocalizedResources.ResourceText098(),
                                    sqlReportServer, prodName, sqlReportServer);
                            }
                            else
                            {
                                html += string.Format(LocalizedResources.ResourceText098(),
                                    sqlReportServer, subProdName, sqlReportServer);
                            }
                        }
                        if (!sqlReportManagerFlag && !sqlReportServerFlag)
                        {
                            // With no URL stored, ResourceText099 receives the name without plus
                            // signs, or the raw subproduct name.
                            if (!subprodFlag)
                            {
                                html += string.Format(LocalizedResources.ResourceText099(),
                                    prNameBuf);
                            }
                            else
                            {
                                html += string.Format(LocalizedResources.ResourceText099(),
                                    SubProductName);
                            }
                        }
                    }
                }
                else
                {
                    // With AREnabled off, the message gets the full ProductName, backslash part
                    // included.
                    html += string.Format(LocalizedResources.ResourceText099(),
                        ProductName);
                }
            }
            else
            {
                html += string.Format(LocalizedResources.ResourceText097(),
                    STR_COMM_VER);
            }
            return html;
        }


        /// <summary>
        /// Gets DB Report info with all posibility values (2 SQL server regkeys paramterers)
        /// </summary>
        /// <param name="IsFullVersion">Is Full version or not</param>
        /// <param name="ProductName">Product Name</param>
        /// <param name="STR_COMM_VER">Community version string</param>
        /// <param name="SubProductName">Subproduct name</param>
        /// <param name="ProdNameForSRS">Product name for using with SRS</param>
        /// <returns>DB Report information</returns>
        public static string GetReportsInfo2(bool IsFullVersion, string ProductName, string STR_COMM_VER,
            string SubProductName, string ProdNameForSRS)
        {
            // Delegates with an empty FullProductName.
            return GetReportsInfo2(IsFullVersion, ProductName, STR_COMM_VER, SubProductName, ProdNameForSRS,
                string.Empty);
        }


        /// <summary>
        /// Works like GetReportsInfo, but report links are offered only when the configured
        /// database exists on the configured server.
        /// </summary>
        public static string GetReportsInfo2(bool IsFullVersion, string ProductName, string STR_COMM_VER,
            string SubProductName, string ProdNameForSRS, string FullProductName)
        {
            string html = string.Empty;
            string sqlReportManager, outRes;
            bool sqlReportServerFlag = false, sqlReportManagerFlag = false, subprodFlag = false, spec_db = false;
            sqlReportManager = string.Empty;
            string sqlReportServer = string.Empty;
            // NewProdName keeps the caller's name for plain messages, while ProdNameForSRS is
            // replaced by ProductName cut at its first backslash, with spaces as plus signs.
            string NewProdName = ProdNameForSRS;
            ProdNameForSRS = ProductName.Split('\\')[0];
            ProdNameForSRS = ProdNameForSRS.Replace(' ', '+');

            string sub_name_srs = string.Empty;
            try
            {
                outRes = string.Empty;
                string[] databaseProducts;
                String serverAdd;
                String buf_database = string.Empty, buf_username = string.Empty;
                serverAdd = string.Empty;
                databaseProducts = null;
                buf_database = string.Empty;

                bool buf_integratedSecurity = true;

                // Each stored value name is lowered before matching; only the five names in the
                // switch are read, each through a fresh GetRegistryDBSetting call.
                databaseProducts = GetDatabaseSettingsKeys(StringLookup.hg(284481029), ProductName);
                //Get all DB settings into variable
                if (databaseProducts != null)
                {
                    foreach (string s in databaseProducts)
                    {
                        switch (s.ToLower())
                        {
                            // The password is decoded only when present; an empty value leaves
                            // outRes empty.
                            case "password":
                                outRes =
                                    Convert.ToString(GetRegistryDBSetting(StringLookup.hg(284481029), ProductName, s));
                                if (string.IsNullOrEmpty(outRes))
                                {
                                    continue;
                                }
                                outRes = AD_Utils.DecodeString(outRes);
                                continue;
                            case "username":
                                buf_username =
                                    Convert.ToString(GetRegistryDBSetting(StringLookup.hg(284481029), ProductName, s));
                                continue;
                            case "integratedsecurity":
                                // A zero value turns integrated security off; if the value name is
                                // absent, the initial true stays.
                                buf_integratedSecurity =
                                    Convert.ToInt32(GetRegistryDBSetting(StringLookup.hg(284481029), ProductName, s)) == 0
                                        ? false
                                        : true;
                                continue;
                            case "database":
                                buf_database =
                                    Convert.ToString(GetRegistryDBSetting(StringLookup.hg(284481029), ProductName, s));
                                continue;
                            case "server":
                                serverAdd =
                                    Convert.ToString(GetRegistryDBSetting(StringLookup.hg(284481029), ProductName, s));
                                continue;
                        }
                    }
                    //Show databaseinfo only if there is both DB and database name
                    if (!string.IsNullOrEmpty(serverAdd) && !string.IsNullOrEmpty(buf_database))
                    {
                        spec_db = DatabaseExists(serverAdd, buf_database, buf_integratedSecurity, buf_username, outRes);
                    }
                    else
                    {
                        spec_db = false;
                    }
                }
                else
                {
                    spec_db = false;
                }
            }
            catch (Exception)
            {
            }

            sqlReportServerFlag = GetDBReportServer(StringLookup.hg(284481029), ProductName) == string.Empty ? false : true;
            sqlReportManagerFlag = GetDBReportManager(StringLookup.hg(284481029), ProductName) == string.Empty ? false : true;
            subprodFlag = !string.IsNullOrEmpty(SubProductName);
            if (subprodFlag)
            {
                sub_name_srs = SubProductName.Replace(' ', '+');
            }

            if (sqlReportServerFlag)
            {
                sqlReportServer = GetDBReportServer(StringLookup.hg(284481029), ProductName);
            }
            if (sqlReportManagerFlag)
            {
                sqlReportManager = GetDBReportManager(StringLookup.hg(284481029), ProductName);
            }

            if (IsFullVersion)
            {
                if (GetAREnabled(StringLookup.hg(284481029), ProductName))
                {
                    //Bug# 164206
                    if (sqlReportServerFlag && sqlReportManagerFlag)
                    {
                        // With both URLs stored, the manager link is shown only for an existing
                        // database; otherwise the plain message uses the caller's name.
                        if (spec_db)
                        {
                            if (!subprodFlag)
                            {
                                html += string.Format(LocalizedResources.ResourceText098(),
                                    sqlReportManager, ProdNameForSRS, sqlReportManager);
                            }
                            else
                            {
                                html += string.Format(LocalizedResources.ResourceText098(),
                                    sqlReportManager, sub_name_srs, sqlReportManager);
                            }
                        }
                        else
                        {
                            html += string.Format(LocalizedResources.ResourceText099(),
                                NewProdName);
                        }
                    }
                    else
                    {
                        // Without both URLs, an existing database gets the single stored URL or,
                        // with none, the plain message; a missing database always gets the plain
                        // message.
                        if (spec_db)
                        {
                            if (sqlReportManagerFlag && !sqlReportServerFlag)
                            {
                                if (!subprodFlag)
                                {
                                    html += string.Format(LocalizedResources.ResourceText098(),
                                        sqlReportManager, ProdNameForSRS, sqlReportManager);
                                }
                                else
                                {
                                    html += string.Format(LocalizedResources.ResourceText098(),
                                        sqlReportManager, sub_name_srs, sqlReportManager);
                                }
                            }
                            if (!sqlReportManagerFlag && sqlReportServerFlag)
                            {
                                if (!subprodFlag)
                                {
                                    html += string.Format(LocalizedResources.ResourceText098(),
                                        sqlReportServer, ProdNameForSRS, sqlReportServer);
                                }
                                else
                                {
                                    html += string.Format(LocalizedResources.ResourceText098(),
                                        sqlReportServer, sub_name_srs, sqlReportServer);
                                }
                            }

                            if (!sqlReportManagerFlag && !sqlReportServerFlag)
                            {
                                if (!subprodFlag)
                                {
                                    html += string.Format(LocalizedResources.ResourceText099(),
                                        NewProdName);
                                }
                                else
                                {
                                    html += string.Format(LocalizedResources.ResourceText099(),
                                        SubProductName);
                                }
                            }
                        }
                        else
                        {
                            html += string.Format(LocalizedResources.ResourceText099(),
                                NewProdName);
                        }
                    }
                }
                else
                {
                    // AREnabled off gives the plain message with the caller's name.
                    html += string.Format(LocalizedResources.ResourceText099(),
                        NewProdName);
                }
            }
            else
            {
                // A non-full version gets the community message regardless of database state.
                html += string.Format(LocalizedResources.ResourceText097(),
                    STR_COMM_VER);
            }
            return html;
        }

        /// <summary>
        /// Gets integrated security state 
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <returns>Integrated security state for a DB</returns>
        public static bool GetDBIntegratedSecurity(string product, string FullProductName)
        {
            // A missing key or value yields null, which Convert.ToBoolean turns into false; a
            // stored 0 is false and any other number true.
            return Convert.ToBoolean(GetRegistryDBSetting(product, FullProductName, "IntegratedSecurity"));
        }

        /// <summary>
        /// Gets SQL user name
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <returns>SQL user name as a string </returns>
        public static string GetDBUserName(string product, string FullProductName)
        {
            // Unlike the integrated-security getter, a missing key or value returns null here and
            // ToString throws NullReferenceException.
            return GetRegistryDBSetting(product, FullProductName, "UserName").ToString();
        }

        /// <summary>
        /// Gets SQL user password
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <returns>SQL user passsword as a string</returns>
        public static string GetDBPassword(string product, string FullProductName)
        {
            // Returns the text as stored, without AD_Utils.DecodeString; GetDBConnectString and
            // GetReportsInfo2 decode it when they read it.
            return GetRegistryDBSetting(product, FullProductName, "Password").ToString();
        }


        /// <summary>
        /// Sets MS SQL server with a regkey
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <param name="serverName">SQL server name</param>
        public static void SetSQLServer(string product, string FullProductName, string serverName)
        {
            // Written through SetRegistryDBSetting, so the key is created when missing and any
            // failure is ignored without notice.
            SetRegistryDBSetting(product, FullProductName, "Server", serverName);
        }


        /// <summary>
        /// Sets MS SQL database with a regkey
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <param name="databaseName">SQL database name</param>
        /// 
        public static void SetSQLDatabase(string product, string FullProductName, string databaseName)
        {
            SetRegistryDBSetting(product, FullProductName, "Database", databaseName);
        }


        /// <summary>
        /// Sets MS SQL report server with a regkey
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <param name="serverName">Report server name</param>
        public static void SetDBReportServer(string product, string FullProductName, string serverName)
        {
            SetRegistryDBSetting(product, FullProductName, "ReportServer", serverName);
        }


        /// <summary>
        /// Sets MS SQL report manager with a regkey
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <param name="serverName">Report manager</param>
        public static void SetDBReportManager(string product, string FullProductName, string serverName)
        {
            SetRegistryDBSetting(product, FullProductName, "ReportManager", serverName);
        }


        /// <summary>
        /// Sets MS SQL user name with a regkey
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <param name="userName">SQL user</param>
        public static void SetDBUserName(string product, string FullProductName, string userName)
        {
            SetRegistryDBSetting(product, FullProductName, "UserName", userName);
        }


        /// <summary>
        /// Sets MS SQL user password with a regkey
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <param name="password">SQL password</param>
        public static void SetDBPassword(string product, string FullProductName, string password)
        {
            // The password is written exactly as given, while readers pass the stored text through
            // AD_Utils.DecodeString.
            SetRegistryDBSetting(product, FullProductName, "Password", password);
        }


        /// <summary>
        /// Sets database integrated security
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <param name="integratedSecurity">Integrated security state to set to a regkey</param>
        /// 
        public static void SetDBIntegratedSecurity(string product, string FullProductName, bool integratedSecurity)
        {
            // The flag is written as 1 or 0, and Registry.SetValue stores an Int32 as a DWord.
            SetRegistryDBSetting(product, FullProductName, "IntegratedSecurity", Convert.ToInt32(integratedSecurity));
        }


        /// <summary>
        /// Sets registered DB setting 
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <param name="settingName">Name of a setting to add</param>
        /// <param name="settingValue">Setting value to add</param>
        /// 
        public static void SetRegistryDBSetting(string product, string FullProductName, string settingName,
            object settingValue)
        {
            // Opens the product key read-only only to learn its name, creating it when missing,
            // then writes by full name with Registry.SetValue, which infers the type from the
            // value: strings become REG_SZ and ints DWORD. A null value is skipped, and every
            // exception is swallowed.
            string shortProdName = GetShortProductName(FullProductName);
            try
            {
                RegistryKey productKey = GetWorkedRegistryKey(shortProdName, product, writable: false);
                try
                {
                    if (productKey == null)
                    {
                        productKey = GetOrCreateWorkedRegistryKey(shortProdName, product);
                    }
                }
                catch (Exception)
                {
                    //do nothing - registry doesn't exist.
                }

                if (productKey != null && settingValue != null)
                {
                    Registry.SetValue(productKey.Name, settingName, settingValue);
                }
            }
            catch (Exception)
            {
                //do nothing;
            }
        }


        /// <summary>
        /// Gets registry DB setting
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="FullProductName">Full product name(Company name + Product name)</param>
        /// <param name="settingName">Registry counter value name</param>
        /// <returns>Registry specified entry value</returns>
        public static object GetRegistryDBSetting(string product, string FullProductName, string settingName)
        {
            // Returns the stored value, or null when the key or value is missing; string.Empty
            // comes back only when opening the key threw.
            string shortProdName = GetShortProductName(FullProductName);
            object res = string.Empty;
            try
            {
                RegistryKey productKey = GetWorkedRegistryKey(shortProdName, product,
                    writable: false); //Operation on 32 on 64-bit OS
                res = productKey?.GetValue(settingName);
            }
            catch (Exception)
            {
                Trace.TraceError("failed to read " + settingName + " from: SOFTWARE\\Ellavan\\" + shortProdName + @"\" +
                                 product + " or " + "SOFTWARE\\Wow6432Node\\Ellavan\\" + shortProdName + @"\" +
                                 product);
            }
            return res;
        }


        /// <summary>
        /// Delete MS SQL settings from the registry
        /// </summary>
        /// <param name="product">Company name</param>
        /// <param name="productName">full product name(Company name + Product name)</param>
        ///
        public static void DeleteSQLSettings(string product, string productName)
        {
            // Deletes the whole product subtree for the short name and product argument, or, for
            // one special short name, a fixed key per platform.
            RegistryKey regKey = null;
            productName = GetShortProductName(productName);
            try
            {
                if (productName != "dnipm")
                {
                    // Existence is tested with the platform and bitness rule of
                    // GetWorkedRegistryKey, but the delete path depends on the platform alone: X64
                    // removes the plain path even from a 32-bit process, and X86 or an unknown
                    // platform removes the Wow6432Node path.
                    if (GetWorkedRegistryKey(productName, product, false) != null)
                    {
                        if (hPlatform == OSBits.Platform.X86)
                            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\Ellavan\" + productName + @"\" +
                                                                   product);
                        else if (hPlatform == OSBits.Platform.X64)
                            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Ellavan\" + productName + @"\" + product);
                        else
                            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\Ellavan\" + productName + @"\" +
                                                                   product);
                    }
                }
                else
                {
                    // The special name uses a different fixed key per platform, opened first to
                    // confirm it exists before its tree is deleted.
                    if (hPlatform == OSBits.Platform.X86)
                        regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ellavan\dnipm4pass");
                    else if (hPlatform == OSBits.Platform.X64)
                        regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ellavan\dnipm4.netPGPass");
                    else
                        regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ellavan\dnipm4pass");

                    if (regKey != null)
                    {
                        if (hPlatform == OSBits.Platform.X86)
                            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Ellavan\dnipm4pass");
                        else if (hPlatform == OSBits.Platform.X64)
                            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Ellavan\dnipm4.netPGPass");
                        else
                            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Ellavan\dnipm4pass");
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are only traced with the plain path and never rethrown.
                Trace.TraceError(@"Failed to delete messages" +
                                 @": SOFTWARE\Ellavan\" + productName + @"\" + product +
                                 ". Exception: " + exception);
            }
        }


        /// <summary>
        /// This function checks database existance
        /// </summary>
        /// <param name="server">Server name</param>
        /// <param name="databaseName">Database name</param>
        /// <param name="bIntegrated">Indicates if to use Window's credentials or not</param>
        /// <param name="username">User name in case if there is no iNTEGRATED security</param>
        /// <param name="password">Password name in case if there is no Integrated security</param>
        public static bool DatabaseExists(string server, string databaseName, bool bIntegrated, string username,
            string password)
        {
            // Connects at server level with the given credentials and reports whether
            // sys.databases has a row with that name.
            SqlConnection connection = null;
            SqlDataReader reader = null;
            bool result = false;

            try
            {
                string connectionString = "Data Source=" + server + ";";

                if (bIntegrated)
                {
                    connectionString += "Integrated Security=SSPI;";
                }
                else
                {
                    connectionString = connectionString + "User ID=" + username + ";Password=" + password + ";";
                }

                connection = new SqlConnection(connectionString);

                connection.Open();

                SqlCommand command = connection.CreateCommand();

                command.CommandText = @"SELECT name FROM sys.databases WHERE name = @name";
                // A null name is looked up as empty, so the result is false.
                command.Parameters.AddWithValue("@name", databaseName ?? string.Empty);
                reader = command.ExecuteReader();
                result = reader.HasRows;
            }
            catch (SqlException e)
            {
                // A SqlException from connecting or querying is rethrown as a plain Exception
                // carrying the localized message, with the original as inner exception; other
                // exceptions pass through unchanged.
                throw new Exception(string.Format(LocalizedResources.ResourceText020(), server, e.Message), e);
            }
            finally
            {
                // The reader is closed before its connection, on every path.
                if (reader != null)
                {
                    reader.Close();
                }

                if (connection != null)
                {
                    connection.Close();
                }
            }

            return result;
        }


        /// <summary>
        /// Connection function to SQl server(Name of server or IP address)
        /// </summary>
        /// <param name="server">Server name</param>
        /// <param name="bIntegrated">Indicates if to use Window's credentials or not</param>
        /// <param name="username">SQL user</param>
        /// <param name="password">SQL password</param>
        public static void ConnectSQLServer(string server, bool bIntegrated, string username, string password)
        {
            // Only tests that a server-level connection opens with these credentials; nothing is
            // returned, and the connection is disposed at once.
            string connectionString;

            using (SqlConnection connection = new SqlConnection())
            {
                connectionString = "Data Source=" + server + ";";

                if (bIntegrated)
                {
                    connectionString += "Integrated Security=SSPI;";
                }
                else
                {
                    connectionString = connectionString + "User ID=" + username + ";Password=" + password + ";";
                }

                connection.ConnectionString = connectionString;

                try
                {
                    connection.Open();
                }
                catch (SqlException e)
                {
                    // The wrapper keeps the SQL message text but not the original exception.
                    throw new Exception(string.Format(LocalizedResources.ResourceText020(), server, e.Message));
                }
            }
        }


        /// <summary>
        /// Gets connection string for MSSQL connection
        /// </summary>
        /// <param name="server">SQL server name</param>
        /// <param name="database">SQL database name</param>
        /// <returns>Connection string</returns>
        public static string GetConnectionString(string server, string database)
        {
            // Always uses integrated security: server S and database D give "Data Source=S;Initial
            // Catalog=D;Integrated Security=SSPI;".
            return "Data Source=" + server + ";" + "Initial Catalog=" + database + ";" + "Integrated Security=SSPI;";
        }


        /// <summary>
        /// Wraps a database name in brackets so it is read as a single identifier
        /// </summary>
        /// <param name="name">Database name</param>
        /// <returns>Bracketed database name</returns>
        private static string QuoteIdentifier(string name)
        {
            // Each closing bracket is doubled so the name stays one bracketed identifier: "a]b"
            // becomes "[a]]b]", and null becomes "[]".
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }


        /// <summary>
        /// This function creates a MS SQL database for a product selected with a specified settings.
        /// </summary>
        /// <param name="server">SQL server name or IP address</param>
        /// <param name="database">SQL database name</param>
        /// <param name="user">SQL server user</param>
        /// <param name="password">SQL server user password</param>
        /// <param name="integratedSecurity">Integrated security state</param>
        /// <param name="productCode">Company name + Product name or short product name</param>
        /// <param name="productId">Product ID</param>
        /// <param name="DBVersion">Current SQL database version of a product</param>
        ///
        public static void CreateDB(string server, string database, string user, string password,
            bool integratedSecurity,
            string productCode, int productId, int DBVersion)
        {
            // Interactive variant that shows every failure in a message box and returns nothing,
            // so callers cannot tell success from failure.
            bool dbResult = false;
            bool databaseExists;
            string masterConnectionString;
            bool exists = false;
            using (SqlConnection masterCon = new SqlConnection())
            {
                try
                {
                    dbResult = true;
                    masterConnectionString = "Data Source=" + server + ";";
                    if (integratedSecurity)
                    {
                        masterConnectionString += "Integrated Security=SSPI;";
                    }
                    else
                    {
                        masterConnectionString = masterConnectionString + "User ID=" + user + ";Password=" +
                                                 password +
                                                 ";";
                    }

                    masterCon.ConnectionString = masterConnectionString;
                    // Connects at server level, without Initial Catalog, so the database can be
                    // created if missing.
                    masterCon.Open();
                }
                catch (SqlException e)
                {
                    MessageBox.Show(string.Format(LocalizedResources.ResourceText020(), server, e.Message),
                        LocalizedResources.ResourceText091(),
                        MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    dbResult = false;
                }

                if (dbResult)
                {
                    try
                    {
                        SqlCommand comm = masterCon.CreateCommand();
                        comm.CommandText =
                            @"SELECT name FROM sys.databases WHERE name = @name";
                        comm.Parameters.AddWithValue("@name", database ?? string.Empty);
                        SqlDataReader rdr = comm.ExecuteReader();
                        // Existence is decided before any command is built, so an existing
                        // database is neither created nor altered here.
                        exists = rdr.HasRows;
                        rdr.Close();
                        if (!exists)
                        {
                            SqlCommand createDatabase = masterCon.CreateCommand();

                            // When missing, the database is created with a command built from two
                            // looked-up fragments around the bracketed name, and the connection
                            // then switches to it.
                            createDatabase.CommandText = StringLookup.hg(284490371) + QuoteIdentifier(database) + StringLookup.hg(284484164);
                            createDatabase.ExecuteNonQuery();
                            SqlCommand useDatabase = masterCon.CreateCommand();

                            useDatabase.CommandText = @"USE " + QuoteIdentifier(database) + StringLookup.hg(284484164);
                            useDatabase.ExecuteNonQuery();
                        }
                    }

                    catch (SqlException sqlScriptException)
                    {
                        MessageBox.Show(string.Format(LocalizedResources.ResourceText021(), database, server,
                            sqlScriptException.Message), LocalizedResources.ResourceText091(),
                            MessageBoxButtons.OK, MessageBoxIcon.Stop);

                        dbResult = false;
                    }
                }

                if (dbResult == true)
                {
                    try
                    {
                        SqlCommand createDatabase = masterCon.CreateCommand();

                        // The USE runs again in every case so the script below lands in the target
                        // database even when it already existed.
                        createDatabase.CommandText = @"USE " + QuoteIdentifier(database) + StringLookup.hg(284484164);

                        createDatabase.ExecuteNonQuery();
                        // The product's SQL script runs as one batch inside that database.
                        CreateDBStructure(masterCon, productCode);
                        SqlCommand sqlCommand = masterCon.CreateCommand();

                        // Checks for a DBVersion row equal to the expected version; the int is
                        // formatted as plain digits.
                        sqlCommand.CommandText = @"SELECT * FROM DBVersion WHERE DBVersion=" + DBVersion.ToString();

                        SqlDataReader rdr = sqlCommand.ExecuteReader();
                        databaseExists = rdr.HasRows;
                        rdr.Close();

                        // Product 6 is exempt from the version row check.
                        if (!databaseExists && productId == 6)
                        {
                            dbResult = true;
                            databaseExists = true;
                        }
                        if (!databaseExists)
                        {
                            dbResult = false;
                            // Otherwise the version is read with a looked-up query into a DataSet;
                            // the first row's DBVersion column is used, and -1 stands for no row.
                            string sqlAVersionCheck = StringLookup.hg(284490259);

                            SqlDataAdapter asqlDA = new SqlDataAdapter();

                            asqlDA.SelectCommand = new SqlCommand(sqlAVersionCheck, masterCon);
                            DataSet adspantan = new DataSet();
                            asqlDA.Fill(adspantan, "DBVersion");
                            DataTable adbuffDT = adspantan.Tables["DBVersion"];
                            DataRow adbuffDR = null;
                            if ((adbuffDT.Rows != null) && (adbuffDT.Rows.Count > 0))
                            {
                                adbuffDR = adbuffDT.Rows[0];
                            }
                            int buffVint = -1; //default value if tables are empty
                            if (adbuffDR != null)
                            {
                                buffVint = Convert.ToInt32(adbuffDR["DBVersion"]);
                            }
                            string buffV = string.Empty;

                            // A warning appears only when a version was found and it is lower than
                            // expected: found 3 with expected 5 warns, while found 7 or no row at
                            // all stays silent.
                            if ((buffVint != -1) && (buffVint < DBVersion))
                                buffV = string.Format(LocalizedResources.ResourceText061(),
                                    database, server);

                            if (!string.IsNullOrEmpty(buffV))
                            {
                                MessageBox.Show(buffV, LocalizedResources.ResourceText091(),
                                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            }
                        }
                    }

                    catch (SqlException sqlScriptException)
                    {
                        // A SQL error in the USE, the script or the version queries is shown
                        // together with the full script path that was run.
                        string pathTosqlData = GetPathForSQL(productCode);
                        pathTosqlData += GetScriptName();
                        MessageBox.Show(string.Format(LocalizedResources.ResourceText022(),
                                database, server, sqlScriptException.Message, pathTosqlData),
                            LocalizedResources.ResourceText091(),
                            MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        dbResult = true;
                    }
                }
            }
        }


        /// <summary>
        /// This function creates a MS SQL database for a product selected with a specified settings.
        /// </summary>
        /// <param name="server">SQL server name or IP address</param>
        /// <param name="database">SQL database name</param>
        /// <param name="user">SQL server user</param>
        /// <param name="password">SQL server user password</param>
        /// <param name="integratedSecurity">Integrated security state</param>
        /// <param name="productCode">Company name + Product name or short product name</param>
        /// <param name="productId">Product ID</param>
        /// <param name="DBVersion">Current SQL database version of a product</param>
        ///
        public static void CreateDB2(string server, string database, string user, string password,
            bool integratedSecurity,
            string productCode, int productId, int DBVersion)
        {
            // Takes the same steps as CreateDB, but each failure is thrown as a plain Exception
            // with the localized message instead of being shown; the original SqlException is not
            // attached.
            string masterConnectionString;

            bool exists1 = false;

            using (SqlConnection masterCon = new SqlConnection())
            {
                try
                {
                    masterConnectionString = "Data Source=" + server + ";";

                    if (integratedSecurity)
                    {
                        masterConnectionString += "Integrated Security=SSPI;";
                    }
                    else
                    {
                        masterConnectionString = masterConnectionString + "User ID=" + user + ";Password=" + password +
                                                 ";";
                    }

                    masterCon.ConnectionString = masterConnectionString;

                    masterCon.Open();
                }
                catch (SqlException e)
                {
                    throw new Exception(string.Format(LocalizedResources.ResourceText020(), server, e.Message));
                }

                try
                {
                    SqlCommand comm = masterCon.CreateCommand();
                    comm.CommandText = @"SELECT name FROM sys.databases WHERE name = @name";
                    comm.Parameters.AddWithValue("@name", database ?? string.Empty);
                    SqlDataReader rdr = comm.ExecuteReader();
                    exists1 = rdr.HasRows;
                    rdr.Close();
                    if (!exists1)
                    {
                        SqlCommand createDatabase = masterCon.CreateCommand();

                        // Creation command built from the same looked-up fragments as in CreateDB.
                        createDatabase.CommandText = StringLookup.hg(284490371) + QuoteIdentifier(database) + StringLookup.hg(284484164);

                        createDatabase.ExecuteNonQuery();

                        SqlCommand useDatabase = masterCon.CreateCommand();

                        useDatabase.CommandText = @"USE " + QuoteIdentifier(database) + StringLookup.hg(284484164);
                        useDatabase.ExecuteNonQuery();
                    }
                }
                catch (SqlException sqlScriptException1)
                {
                    throw new Exception(string.Format(LocalizedResources.ResourceText021(), database, server,
                        sqlScriptException1.Message));
                }

                try
                {
                    SqlCommand createDatabase = masterCon.CreateCommand();

                    createDatabase.CommandText = @"USE " + QuoteIdentifier(database) + StringLookup.hg(284484164);
                    createDatabase.ExecuteNonQuery();
                    CreateDBStructure(masterCon, productCode);
                    SqlCommand sqlCommand = masterCon.CreateCommand();

                    sqlCommand.CommandText = @"SELECT * FROM DBVersion WHERE DBVersion=" + DBVersion.ToString();

                    SqlDataReader rdr = sqlCommand.ExecuteReader();
                    bool databaseExists = rdr.HasRows;
                    rdr.Close();

                    // Product 6 again skips the version row check.
                    if (!databaseExists && productId == 6)
                    {
                        databaseExists = true;
                    }
                    if (!databaseExists)
                    {
                        string sqlAVersionCheck = StringLookup.hg(284490259);

                        SqlDataAdapter asqlDA = new SqlDataAdapter();

                        asqlDA.SelectCommand = new SqlCommand(sqlAVersionCheck, masterCon);
                        DataSet adspantan = new DataSet();
                        asqlDA.Fill(adspantan, "DBVersion");
                        DataTable adbuffDT = adspantan.Tables["DBVersion"];
                        DataRow adbuffDR = null;
                        if ((adbuffDT.Rows != null) && (adbuffDT.Rows.Count > 0))
                        {
                            adbuffDR = adbuffDT.Rows[0];
                        }
                        int buffVint = -1; //default value if tables are empty
                        if (adbuffDR != null)
                        {
                            buffVint = Convert.ToInt32(adbuffDR["DBVersion"]);
                        }
                        string buffV = string.Empty;

                        if ((buffVint != -1) && (buffVint < DBVersion))
                            buffV = string.Format(LocalizedResources.ResourceText061(),
                                database, server);

                        if (!string.IsNullOrEmpty(buffV))
                        {
                            // This Exception is not a SqlException, so it escapes the catch below
                            // unchanged.
                            throw new Exception(buffV);
                        }
                    }
                }
                catch (SqlException sqlScriptException1)
                {
                    // Script and query errors report the script path that was used.
                    string pathTosqlData = GetPathForSQL(productCode);
                    pathTosqlData += GetScriptName();
                    throw new Exception(string.Format(LocalizedResources.ResourceText022(),
                        database, server, sqlScriptException1.Message, pathTosqlData));
                }
            }
        }


        /// <summary>
        /// Changes a path for string in a case if server is connected with non-standart server name
        /// </summary>
        /// <param name="server">Server name</param>
        /// <param name="originalString">String to edit</param>
        /// <returns>Edited string</returns>
        public static string ChangeSRSDependentPath(string server, string originalString)
        {
            // Picks the host for the report URL: an empty server or "default" in any case gives
            // localhost, otherwise the part before the first backslash or slash, so "SQL01\INST"
            // gives "SQL01" and "\INST" gives localhost.
            string temppath = string.IsNullOrEmpty(server) ? "localhost" : server;
            if (!string.IsNullOrEmpty(temppath))
            {
                if (string.Compare(server, @"default", true) == 0)
                {
                    temppath = "localhost";
                }
                else
                {
                    try
                    {
                        string[] temp = server.Split('\\', '/');
                        if (temp.Length > 0)
                        {
                            if (string.Compare(temp[0], string.Empty, true) == 0)
                            {
                                temppath = "localhost";
                            }
                            else
                            {
                                temppath = temp[0];
                            }
                        }
                    }
                    catch
                    {
                        temppath = server;
                    }
                }
            }

            // index points seven characters past the first "%3f", or to 6 when it is absent, and
            // the kept tail starts at the first "%2f" found after it. For "a%3f%2fRoot%2fSales",
            // index is 8, the tail is "%2fSales", and the result ends "ItemPath=%2f%2fSales". With
            // no such "%2f", index1 is -1 and Substring throws ArgumentOutOfRangeException.
            int index = originalString.IndexOf(@"%3f", StringComparison.OrdinalIgnoreCase) + 7;
            int index1 = originalString.IndexOf(@"%2f", index + 1);
            // The verbatim literal keeps the backslash before the question mark in the returned
            // text.
            return @"http://" + temppath + @"/reports/Pages/Folder.aspx\?ItemPath=%2f" +
                   originalString.Substring(index1);
        }


        /// <summary>
        /// Delete SQL database
        /// </summary>
        /// <param name="server">Server name</param>
        /// <param name="database">Database name</param>
        /// <param name="user">SQL user</param>
        /// <param name="password">SQL password</param>
        /// <param name="integratedSecurity">Integrated security status</param>
        public static void DeleteDb(string server, string database, string user, string password,
            bool integratedSecurity)
        {
            // Drops a database if sys.databases lists it; a missing database is left alone without
            // error.
            string masterConnectionString;

            using (SqlConnection masterCon = new SqlConnection())
            {
                try
                {
                    masterConnectionString = "Data Source=" + server + ";";

                    if (integratedSecurity)
                    {
                        masterConnectionString += "Integrated Security=SSPI;";
                    }
                    else
                    {
                        masterConnectionString = masterConnectionString + "User ID=" + user + ";Password=" + password +
                                                 ";";
                    }

                    masterCon.ConnectionString = masterConnectionString;

                    masterCon.Open();
                }
                catch (SqlException e)
                {
                    // A connection failure uses the same localized message as the other
                    // server-level connects.
                    throw new Exception(string.Format(LocalizedResources.ResourceText020(), server, e.Message));
                }

                try
                {
                    SqlCommand comm = masterCon.CreateCommand();
                    comm.CommandText = @"SELECT name FROM sys.databases WHERE name = @name";
                    comm.Parameters.AddWithValue("@name", database ?? string.Empty);
                    SqlDataReader rdr = comm.ExecuteReader();
                    bool truehAS = rdr.HasRows;
                    rdr.Close();
                    if (truehAS)
                    {
                        SqlCommand sqlDeleteCommand = masterCon.CreateCommand();
                        // Closing brackets are doubled as in QuoteIdentifier; database cannot be
                        // null here, since a null name is looked up as empty and finds no row.
                        string quotedName = database.Replace("]", "]]");

                        // One batch switches to master, checks the name again, forces single-user
                        // mode with ROLLBACK IMMEDIATE, which disconnects other sessions and rolls
                        // back their open transactions, and then drops the database.
                        sqlDeleteCommand.CommandText = @"USE [master]" +
                                                       "if exists (select name from sys.databases where name = @name)" +
                                                       " ALTER DATABASE[" + quotedName +
                                                       "] SET SINGLE_USER WITH ROLLBACK IMMEDIATE DROP DATABASE[" +
                                                       quotedName + "];";
                        sqlDeleteCommand.Parameters.AddWithValue("@name", database);

                        sqlDeleteCommand.ExecuteNonQuery();
                    }
                }
                catch (SqlException e)
                {
                    // A failure of the lookup or the drop is rethrown with the localized delete
                    // message, without the original exception attached.
                    throw new Exception(string.Format(LocalizedResources.ResourceText023(), database, server, e.Message));
                }
            }
        }

        #endregion
    }
}

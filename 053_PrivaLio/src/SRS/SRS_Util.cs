/*
 * Deploys Reporting Services content through the ReportingService2005 SOAP proxy that the class
 * extends. A Connect overload has to run first, because it sets the Url and credentials that every
 * later call uses. ConfigureDataSource makes sure a folder exists under the root and creates a
 * shared data source in it. It may then generate a report model after querying the product
 * database. UploadReportDefintion mirrors the local report directory tree as server folders, at
 * most once per instance as guarded by DirFlg, then uploads one report file and points it at a
 * named shared source; ItemExists backs every folder check.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using Microsoft.SqlServer.ReportingServices2005;
using Ellavan.Common;

namespace PrivaLio.SRS
{
    /// <summary>
    /// Utility for deploying SRS reports
    /// </summary>
    public class SRS_Util : ReportingService2005, IDisposable
    {
        /// <summary>
        /// Turns true once processFolders has handled the first subdirectory, and processFolders
        /// returns true in every branch. Later UploadReportDefintion calls on the same instance
        /// then skip the folder walk.
        /// </summary>
        public bool DirFlg;

        /// <summary>
        /// Base address with a trailing slash, stored by the Connect overloads after they set Url.
        /// </summary>
        private string baseServerUrl = string.Empty;
        /// <summary>
        /// Set to the folder name by ConfigureDataSource; the model is searched for and generated
        /// under this name.
        /// </summary>
        private string modelName = string.Empty;

        /// <summary>
        /// Сonnect to web service
        /// </summary>
        /// <param name="baseUrl">http://url_to_service</param>
        public void Connect(string baseUrl)
        {
            if (string.IsNullOrEmpty(baseUrl))
                throw new ArgumentException(Strings.Get("SRS.InvalidArgument.UrlIsEmpty"));

            // Appending a slash keeps the service postfix from being joined onto the last segment,
            // so a base of ".../ReportServer" becomes ".../ReportServer/" before the postfix is
            // added.
            if (baseUrl[baseUrl.Length - 1] != '/')
            {
                baseUrl += "/";
            }

            // The proxy runs under the current process's Windows identity.
            this.Credentials = CredentialCache.DefaultCredentials;
            this.Url = baseUrl + Strings.Get("SRS.ServerUrl.Postfix");
            baseServerUrl = baseUrl;
        }

        /// <summary>
        /// Connect ro web service
        /// </summary>
        /// <param name="baseUrl">http://url_to_service</param>
        /// <param name="userName">domain\username</param>
        /// <param name="userPassword">pw_for_the_user</param>
        /// <param name="windowsAuthentication">true - windows authentication, false - custom</param>
        public void Connect(string baseUrl, string userName, string userPassword, Boolean windowsAuthentication)
        {
            // With Windows authentication the user name and password are ignored.
            if (windowsAuthentication)
            {
                Connect(baseUrl);
            }
            else
            {
                Connect(baseUrl, userName, userPassword);
            }
        }

        /// <summary>
        /// Connect ro web service
        /// </summary>
        /// <param name="baseUrl">http://url_to_service</param>
        /// <param name="userName">domain\username</param>
        /// <param name="userPassword">pw_for_the_user</param>
        public void Connect(string baseUrl, string userName, string userPassword)
        {
            // When both values are empty this falls back to the current Windows identity; if only
            // one is empty, it is treated as an empty string below.
            if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(userPassword))
            {
                Connect(baseUrl);
                return;
            }

            if (string.IsNullOrEmpty(baseUrl))
                throw new ArgumentException(Strings.Get("SRS.InvalidArgument.UrlIsEmpty"));

            if (baseUrl[baseUrl.Length - 1] != '/')
            {
                baseUrl += "/";
            }

            if (string.IsNullOrEmpty(userName)) userName = "";
            if (string.IsNullOrEmpty(userPassword)) userPassword = "";

            string domain = "";

            if (userName.Split('\\').Length == 2)
            {
                domain = userName.Split('\\')[0];
                userName = userName.Split('\\')[1];
            }

            System.Net.NetworkCredential credential = new NetworkCredential(userName,userPassword, domain);
            this.Credentials = credential;

            this.Url = baseUrl + Strings.Get("SRS.ServerUrl.Postfix");
            baseServerUrl = baseUrl;
        }


        /// <summary>
        /// Checks if item exists
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public Boolean ItemExists(String name, String parent)
        {
            // Searches parent for items whose Name equals name, then reports a hit only when a
            // result's path is exactly name directly under parent, compared ignoring case.
            // Same-named items found further down the tree therefore do not count.
            SearchCondition foldnameCond = new SearchCondition();
            bool hasFold = false;

            foldnameCond.Condition = ConditionEnum.Equals;
            foldnameCond.ConditionSpecified = true;

            foldnameCond.Name = "Name";
            foldnameCond.Value = name;

            SearchCondition[] conditions = new SearchCondition[] { foldnameCond };

            foreach (CatalogItem child in this.FindItems(parent, BooleanOperatorEnum.And, conditions))
            {
                // A parent of "/" uses the root path format and any other parent uses the general
                // one; a compare result of zero means the path matches.
                int isSameRepo = string.Compare(child.Path, parent == "/" ? String.Format(Strings.Get("SRS.ItemPath.RootFormat"), parent, name) : String.Format(Strings.Get("SRS.ItemPath.Format"), parent, name), true);
                if (isSameRepo == 0)
                {
                    hasFold = true;
                    break;
                }
            }

            return hasFold;
        }


       
        /// <summary>
        /// Create datasource on rs server
        /// </summary>
        /// <param name="name">Data source name</param>
        /// <param name="folderName">Folder name</param>
        /// <param name="productName">Ellavan product name</param>
        /// <param name="connectionString">DB connection string</param>
        /// <param name="userName">SRS's credentials</param>
        /// <param name="password">SRS's credentials</param>
        public void ConfigureDataSource(string name, string folderName, string productName, string connectionString, string userName, string password)
        {
            // The data source is created inside a folder directly under the root, so that folder
            // is created first when it is missing.
            if (!ItemExists(folderName, Strings.Get("SRS.ItemPath.Root")))
            {
                CreateFolder(folderName, Strings.Get("SRS.ItemPath.Root"), null);
            }

            DataSourceDefinition definition = new DataSourceDefinition();

            definition.ConnectString = connectionString;
            // A non-empty user name makes the server store these credentials with the source;
            // otherwise the server uses integrated Windows credentials.
            if (!string.IsNullOrEmpty(userName))
            {
                definition.CredentialRetrieval = CredentialRetrievalEnum.Store;
                definition.UserName = userName;
                definition.Password = password;
            }
            else
            {
                definition.CredentialRetrieval = CredentialRetrievalEnum.Integrated;
            }

            definition.Enabled = true;
            definition.EnabledSpecified = true;
            definition.Extension = Strings.Get("SRS.DataSource.Extension");
            definition.ImpersonateUserSpecified = false;
            definition.Prompt = null;
            definition.WindowsCredentials = false;

            // bLogging controls whether a create failure is traced, and it is also passed as
            // CreateDataSource's overwrite flag.
            bool bLogging = false;

            try
            {
                object registryValue = DB_Utils.GetRegistryDBSetting(DB_Utils.HKLM, productName, "Export Debug");
                // A missing registry value counts as true, and so does any failure while reading
                // or converting it. Logging and overwriting are therefore on unless the setting
                // reads as false.
                bLogging = Convert.ToBoolean(registryValue ?? true);
            }
            catch
            {
                bLogging = true;
            }

            try
            {
                // A failure here is only traced, and only when bLogging is true; the model step
                // below still runs.
                CreateDataSource(name, Strings.Get("SRS.ItemPath.Root") + folderName, bLogging, definition, null);
            }
            catch (Exception ex)
            {
                if (bLogging)
                    Trace.TraceError(Strings.Get("SRS.TraceError.OperationFailed") + ex.ToString());
            }
            modelName = folderName;
            try
            {
                // The model has the same name as the folder and is looked for inside that folder;
                // it is generated only when it is absent.
                if (!ItemExists(modelName, Strings.Get("SRS.ItemPath.Root") + folderName)) // check model
                {
                    string connStr = DB_Utils.GetDBConnectString(DB_Utils.HKLM, productName);

                    if (string.IsNullOrEmpty(connStr))
                        throw new Exception(LocalizedResources.ResourceText055());

                    // Reads the first column of the first row returned by the check query. The
                    // model is generated only when that text is non-empty and contains neither
                    // configured marker string.
                    var conn = new SqlConnection(connStr);
                    conn.Open();
                    var cmd = new SqlCommand(Strings.Get("SRS.TableCheckQuery"), conn);
                    var dr = cmd.ExecuteReader();
                    if (dr.FieldCount != 0)
                    {
                        dr.Read();

                        var record = Convert.ToString(dr[0]);
                        conn.Close();
                        if (!String.IsNullOrEmpty(record) && !record.Contains(Strings.Get("SRS.ModelValidation.DesignCheck")) && !record.Contains(Strings.Get("SRS.ModelValidation.ValidationMessage")))
                        {
                            // The model is built from the data source just created, addressed as
                            // root + folder + root + name, and is placed in that same folder.
                            GenerateModel(Strings.Get("SRS.ItemPath.Root") + folderName + Strings.Get("SRS.ItemPath.Root") + name, modelName, Strings.Get("SRS.ItemPath.Root") + folderName, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the model step, including an empty connection string, is traced
                // whatever the value of bLogging and is not rethrown.
                Trace.TraceError(Strings.Get("SRS.GenerateModelErrorMessage") + ex.Message + Strings.Get("SRS.GenerateModelStackTrace") + ex.StackTrace);
            }
        }
        #region IDisposable Members

        /// <summary>
        /// Finalization is suppressed because the managed disposal has already run through the base
        /// class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
        }

        #endregion



        #region "Upload SRS Report"

        /// <summary>
        /// Creates folder and uploads all RDLs from specified folder to SRS reserver
        /// </summary>
        /// <param name="rdlPath">Path to report files</param>
        /// <param name="rdlFileName">Report file name (full path)</param>
        /// <param name="folderName">SRS folder name</param>
        /// <param name="reportName">Report Name</param>
        /// <param name="dataSourceName">SRS datasource name</param>
        public void UploadReportDefintion(string rdlPath, string rdlFileName, String folderName, string reportName, string dataSourceName)
        {
            // When rdlPath has no subdirectories DirFlg stays false, so the root folder check and
            // directory scan repeat on every call.
            if (!DirFlg)
            {
                if (!ItemExists(folderName, Strings.Get("SRS.ItemPath.Root")))
                {
                    CreateFolder(folderName, Strings.Get("SRS.ItemPath.Root"), null);
                }

                // Each top-level subdirectory of rdlPath is mirrored, with its whole subtree, by
                // processFolders.
                string[] dirArr = Directory.GetDirectories(rdlPath, Strings.Get("Common.Wildcard.All"), SearchOption.TopDirectoryOnly);
                for (int i = 0; i < dirArr.Length; i++)
                {
                    DirFlg = processFolders(dirArr[i], rdlPath, folderName);
                }
            }

            string topFolder = string.Empty;
            // Derives the server folder from where the file sits. For a file ending "\Sub\Rep.rdl"
            // with reportName "Rep", the last "Rep" and the four characters after it are cut,
            // leaving the directory "...\Sub\". If the name is not found, topFolder stays empty
            // and the report goes to the root.
            if (!string.IsNullOrEmpty(rdlFileName))
            {
                int idx = rdlFileName.LastIndexOf(reportName, System.StringComparison.OrdinalIgnoreCase);
                if (idx != -1)
                {
                    topFolder = rdlFileName.Remove(idx, reportName.Length + 4);
                    // A remainder no longer than rdlPath means the file sits directly in rdlPath,
                    // so the report goes into folderName itself.
                    if (topFolder.Length > rdlPath.Length)
                    {
                        // The local base path is swapped for the server folder name, so the rest
                        // of the path becomes nested server folders.
                        topFolder = topFolder.Replace(rdlPath, folderName + Strings.Get("Common.PathSeparator.Backslash"));
                        if (topFolder.Contains(Strings.Get("Common.PathSeparator.Backslash")))
                        {
                            topFolder = topFolder.Replace('\\', '/');
                        }
                        // Drops the trailing separator left over after the file name was cut off.
                        topFolder = topFolder.Remove(topFolder.Length - 1);
                    }
                    else
                    {
                        topFolder = folderName;
                    }
                }
            }


            // The whole file is read into memory and sent as the report definition.
            FileStream stream = File.Open(rdlFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] definition = new byte[stream.Length];
            stream.Read(definition, 0, definition.Length);
            stream.Close();

            // Create reports

            CreateReport(reportName, Strings.Get("SRS.ItemPath.Root") + topFolder, true, definition, null);



            // Only the report's first data source is repointed to the shared source named
            // dataSourceName; any others keep their definitions.
            DataSource[] dso = this.GetItemDataSources(Strings.Get("SRS.ItemPath.Root") + topFolder + Strings.Get("SRS.ItemPath.Root") + reportName);
            DataSourceReference dsr = new DataSourceReference();
            dsr.Reference = dataSourceName;
            dso[0].Item = dsr;
            this.SetItemDataSources(Strings.Get("SRS.ItemPath.Root") + topFolder + Strings.Get("SRS.ItemPath.Root") + reportName, dso);
        }

        /// <summary>
        /// Mirrors one local directory as a server folder and recurses into its subdirectories.
        /// path is directory with the parentPath prefix removed, and the folder is created under
        /// the root plus folder, or directly under folder when folder equals the root string. Each
        /// recursion passes directory plus a separator as the new prefix and a folder extended by
        /// path, so every level nests under the one above.
        /// </summary>
        private bool processFolders(String directory, String parentPath, String folder)
        {
            string fd;
            string curDir = directory, path = string.Empty;
            String crf, rpp;
            crf = directory;
            rpp = parentPath;
            fd = folder;
            if (crf.Length > rpp.Length)
            {
                path = crf = crf.Remove(0, rpp.Length);

                if (crf.Contains(Strings.Get("Common.PathSeparator.Backslash")))
                {
                    crf.Replace('\\', '/');
                }
            }
            else
            {
                crf = string.Empty;
            }
            if (!String.IsNullOrEmpty(crf))
            {
                crf = fd + Strings.Get("SRS.ItemPath.Root") + crf;
                
            }
            else
            {
                crf = fd;
            }

            string[] dr = Directory.GetDirectories(directory, Strings.Get("Common.Wildcard.All"), SearchOption.TopDirectoryOnly);
            // Both branches create the folder when it is missing; only a directory that has
            // children goes on to recurse.
            if (dr.Length != 0)
            {
                if (!ItemExists(path, fd != Strings.Get("SRS.ItemPath.Root") ? Strings.Get("SRS.ItemPath.Root") + fd : fd))
                {
                    CreateFolder(path, fd != Strings.Get("SRS.ItemPath.Root") ? Strings.Get("SRS.ItemPath.Root") + fd : fd, null);
                }
                
                // Children are created inside the folder just made rather than beside it.
                fd = fd + Strings.Get("SRS.ItemPath.Root") + path;
                for (int i = 0; i < dr.Length; i++)
                {
                    DirFlg = processFolders(dr[i], directory + Strings.Get("Common.PathSeparator.Backslash"), fd);
                }
            }
            else
            {
                if (!ItemExists(path, fd != Strings.Get("SRS.ItemPath.Root") ? Strings.Get("SRS.ItemPath.Root") + fd : fd))
                {
                    
                    CreateFolder(path, fd != Strings.Get("SRS.ItemPath.Root") ? Strings.Get("SRS.ItemPath.Root") + fd : fd, null);
                }
                return true;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Lists the root folder's direct children with the current Url and credentials. An
        /// unreachable server or denied access comes back as an exception from this call.
        /// </summary>
        public void ValidateServer()
        {
            // RS in AW2008 RC0 doesn't have "GetProperties" method for Root folder        
            CatalogItem[] items = this.ListChildren(Strings.Get("SRS.ItemPath.Root"), false);
        }
    }
}

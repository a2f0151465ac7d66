/*
 * Mirrors a directory tree onto a report catalog. The constructor scans the directory named by
 * Key() for data source files and report files. When child loading is on, it then builds a
 * FolderNode for each subdirectory with the same settings, so the whole tree is read from disk up
 * front. Apply then walks that tree against a CatalogFolder, handling data sources, then reports,
 * then child folders recursively. In each folder it first deletes catalog items that have no local
 * counterpart and then creates or republishes the local ones, while a shared ErrorHandler decides
 * whether a failing report is skipped or its exception rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Once constructed the node behaves as a read-only snapshot: the three dictionaries are filled
/// only from the constructor through the private Load and Add methods, and the public Contains, Get
/// and Enumerate members only query them.
/// </summary>
internal sealed class FolderNode : NamedReference, ICatalogItem, ICatalogItemAccessor
{
    #region properties
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool loadChildren;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool retryFailed;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ErrorHandler errorHandler;

    /// <summary>
    /// Keyed by each child's Source().Value; a repeated key makes Add throw and aborts
    /// construction.
    /// </summary>
    private readonly Dictionary<string, FolderNode> childFolders = new Dictionary<string, FolderNode>();

    /// <summary>
    /// Keyed by each builder's Source().Value, so a repeated key throws the same way.
    /// </summary>
    private readonly Dictionary<string, DataSourceDefinitionBuilder> dataSources = new Dictionary<string, DataSourceDefinitionBuilder>();

    /// <summary>
    /// Keyed by the id read from each report file rather than by path, so two files with the same
    /// id keep only the first one added.
    /// </summary>
    private readonly Dictionary<Guid, ConfigurationFile> reports = new Dictionary<Guid, ConfigurationFile>();
    #endregion

    #region constructor
    /// <summary>
    /// The error handler is set before LoadReports because that method consults it when a report
    /// file can't be read. Any exception that escapes, including one from a child's constructor,
    /// aborts construction of the whole tree.
    /// </summary>
    public FolderNode(string locationPath, bool loadChildren = true, bool retryFailed = true, ErrorFlags errorFlags = ErrorFlags.Propagate)
        : base(locationPath, ReportName.FromFileName(locationPath))
    {
        using (new Log.LogScope(StringResolver.GetString(-1851569518), Log.LogLevel.Debug))
        {
            Log.LogInfo(StringResolver.GetString(-1851569869) + Key());
            Log.LogInfo(StringResolver.GetString(-1851569492) + loadChildren.ToString());
            Log.LogInfo(StringResolver.GetString(-1851569574) + retryFailed.ToString());
            SetLoadChildren(loadChildren);
            SetRetryFailed(retryFailed);
            SetErrorHandler(new ErrorHandler(errorFlags, EventLogWriter.EventId.ReportDeploymentFailed, ResourceStrings.GetMessage04()));
            LoadDataSources();
            LoadReports();
            bool loadChildren1 = IsLoadChildren();
            if (loadChildren1)
            {
                // Recursive: each child constructor repeats this scan for its own subdirectories,
                // so depth is bounded only by the directory tree.
                LoadChildFolders();
            }
        }
    }
    #endregion

    public bool IsLoadChildren()
    {
        return this.loadChildren;
    }

    private void SetLoadChildren(bool loadChildren)
    {
        this.loadChildren = loadChildren;
    }

    public bool IsRetryFailed()
    {
        return this.retryFailed;
    }

    private void SetRetryFailed(bool retryFailed)
    {
        this.retryFailed = retryFailed;
    }

    public ErrorHandler GetErrorHandler()
    {
        return this.errorHandler;
    }

    private void SetErrorHandler(ErrorHandler errorHandler)
    {
        this.errorHandler = errorHandler;
    }

    #region files
    private static string[] GetDirectories(string searchDirectory)
    {
        // Directory.GetDirectories returns paths prefixed with searchDirectory, so each can be
        // passed straight to a child FolderNode as its location.
        string[] directories = Directory.GetDirectories(searchDirectory);

        return directories;
    }

    private static string[] GetFiles(string searchDirectory, string filter)
    {
        // Only the top level of searchDirectory is searched; subfolders are covered by their own
        // child nodes.
        string[] fileList = Directory.GetFiles(searchDirectory, filter);

        return fileList;
    }

    private static string[] GetDataSourceFiles(string searchDirectory)
    {
        string[] fileList = GetFiles(searchDirectory, StringResolver.GetString(-1851569544));

        return fileList;
    }

    private static string[] GetReportFiles(string searchDirectory)
    {
        string[] fileList = GetFiles(searchDirectory, StringResolver.GetString(-1851569556));

        return fileList;
    }
    #endregion

    #region child folders
    private void LoadChildFolders()
    {
        foreach (string directoryPath in GetDirectories(Key()))
        {
            // Children inherit the child-loading and retry switches and the flags of this node's
            // handler.
            AddChildFolder(new FolderNode(directoryPath, IsLoadChildren(), IsRetryFailed(), GetErrorHandler().GetFlags()));
        }
    }

    private void AddChildFolder(FolderNode folder)
    {
        childFolders.Add(folder.Source().Value, folder);
    }

    public bool ContainsChildFolder(IItemPath path)
    {
        bool flag = path == null;
        if (flag)
        {
            throw new ArgumentNullException(StringResolver.GetString(-1851569568));
        }
        // Lookup uses the dictionary's default ordinal string comparison, so a path differing only
        // in case counts as a different folder.
        bool result = childFolders.ContainsKey(path.Value);
        return result;
    }

    public ICatalogItem GetChildFolder(IItemPath path)
    {
        bool flag = path == null;
        if (flag)
        {
            throw new ArgumentNullException(StringResolver.GetString(-1851569641));
        }
        // The indexer throws KeyNotFoundException for an unknown path, so callers check
        // ContainsChildFolder first.
        ICatalogItem result = childFolders[path.Value];
        return result;
    }

    public IEnumerable<ICatalogItem> EnumerateChildFolders()
    {
        // Lazy iterator; yields in dictionary order, which need not match the order the
        // directories were found.
        foreach (KeyValuePair<string, FolderNode> childFolder in this.childFolders)
        {
            yield return childFolder.Value;
        }
    }
    #endregion

    #region data sources
    private void LoadDataSources()
    {
        foreach (string fileName in GetDataSourceFiles(Key()))
        {
            AddDataSource(new DataSourceDefinitionBuilder(fileName));
        }
    }

    private void AddDataSource(DataSourceDefinitionBuilder dataSource)
    {
        dataSources.Add(dataSource.Source().Value, dataSource);
    }

    public bool ContainsDataSource(IItemPath path)
    {
        bool flag = path == null;
        if (flag)
        {
            throw new ArgumentNullException(StringResolver.GetString(-1851569654));
        }
        bool result = dataSources.ContainsKey(path.Value);
        return result;
    }

    public DataSourceModel GetDataSource(IItemPath path)
    {
        bool flag = path == null;
        if (flag)
        {
            throw new ArgumentNullException(StringResolver.GetString(-1851569663));
        }
        // Throws KeyNotFoundException for an unknown path, as GetChildFolder does.
        DataSourceModel result = dataSources[path.Value];
        return result;
    }

    public IEnumerable<DataSourceModel> EnumerateDataSources()
    {
        foreach (DataSourceDefinitionBuilder dataSource in this.dataSources.Values)
        {
            yield return dataSource;
        }
    }
    #endregion

    #region reports
    private void LoadReports()
    {
        foreach (string fileName in GetReportFiles(Key()))
        {
            // A report file that fails to load is logged and offered to the handler with its file
            // name; if the handler absorbs it, the loop moves on to the next file, otherwise the
            // exception leaves the constructor.
            try
            {
                AddReport(new ConfigurationFile(fileName));
            }
            catch (Exception ex)
            {
                Log.LogDebug(new object[] { StringResolver.GetString(-1851569612), ex });

                // Rethrow when there is no handler or HandleException returns false; a true return
                // means the failure is absorbed.
                bool rethrow = GetErrorHandler() == null || !GetErrorHandler().HandleException(ex, new object[] { fileName });
                if (rethrow)
                {
                    throw;
                }
            }
        }
    }

    private void AddReport(ConfigurationFile report)
    {
        using (new Log.LogScope(StringResolver.GetString(-1851569201), Log.LogLevel.Debug))
        {
            Log.LogInfo(StringResolver.GetString(-1851569177) + report.Key());
            // A report without an id can't serve as a dictionary key, so it is logged and skipped.
            Guid? id = report.TryGetId();
            bool noId = !id.HasValue;
            if (noId)
            {
                Log.LogInfo(StringResolver.GetString(-1851569262));
                return;
            }
            // On a repeated id the first file wins, and the log names the file already registered
            // under that id.
            bool duplicate = reports.ContainsKey(id.Value);
            if (duplicate)
            {
                Log.LogInfo(StringResolver.GetString(-1851569326));
                Log.LogInfo(StringResolver.GetString(-1851569408) + reports[id.Value].Key());
                return;
            }
            reports.Add(id.Value, report);
        }
    }

    public bool ContainsReport(Guid id)
    {
        bool result = reports.ContainsKey(id);
        return result;
    }

    public IConfigSource GetReport(Guid id)
    {
        // Throws KeyNotFoundException for an id not loaded; check ContainsReport first.
        IConfigSource result = reports[id];
        return result;
    }

    public IEnumerable<IConfigSource> EnumerateReports()
    {
        foreach (ConfigurationFile report in this.reports.Values)
        {
            yield return report;
        }
    }
    #endregion

    /// <summary>
    /// Within each folder the order is data sources, reports, then child folders, so a folder's own
    /// items are synced before recursing. The overwrite flag reaches data sources and child folders
    /// only; reports are republished by comparison whatever its value.
    /// </summary>
    public void Apply(CatalogFolder target, bool overwrite)
    {
        bool flag = target == null;
        if (flag)
        {
            throw new ArgumentNullException(StringResolver.GetString(-1851570980));
        }
        using (new Log.LogScope(StringResolver.GetString(-1851570989), Log.LogLevel.Debug))
        {
            SyncDataSources(target, overwrite);
            SyncReports(target);
            SyncChildFolders(target, overwrite);
        }
    }

    #region apply -> child folders
    private void RemoveObsoleteChildFolders(CatalogFolder target)
    {
        using (new Log.LogScope(StringResolver.GetString(-1851570958), Log.LogLevel.Debug))
        {
            foreach (ICatalogItem item in target.EnumerateChildFolders())
            {
                CatalogFolder childFolder = (CatalogFolder)item;
                // A catalog child folder survives only if its PathReference value equals the
                // Source value of a loaded child; with loadChildren false childFolders is empty,
                // so every child folder of target is deleted.
                bool obsolete = !ContainsChildFolder(childFolder.PathReference());
                if (obsolete)
                {
                    childFolder.Delete();
                }
            }
        }
    }

    private void ApplyChildFolders(CatalogFolder target, bool overwrite)
    {
        using (new Log.LogScope(StringResolver.GetString(-1851571018), Log.LogLevel.Debug))
        {
            foreach (ICatalogItem item in EnumerateChildFolders())
            {
                FolderNode childFolder = (FolderNode)item;
                ApplyChildFolder(target, childFolder, overwrite);
            }
        }
    }

    private static CatalogFolder GetOrCreateChildFolder(CatalogFolder target, FolderNode childFolder)
    {
        // An existing catalog folder is reused so its contents get synced through the recursive
        // Apply rather than recreated.
        bool exists = target.ContainsChildFolder(childFolder.Source());
        if (exists)
        {
            return target.GetChildFolder(childFolder.Source()) as CatalogFolder;
        }
        return target.CreateChildFolder(childFolder.Source()) as CatalogFolder;
    }

    private static bool ShouldBeHidden(CatalogFolder folder)
    {
        // Compares the full path value with one resolved string, so only that exact path is
        // hidden.
        bool result = folder.PathReference().Value == StringResolver.GetString(-1851571131);
        return result;
    }

    private static void ApplyChildFolder(CatalogFolder target, FolderNode childFolder, bool overwrite)
    {
        CatalogFolder folder = GetOrCreateChildFolder(target, childFolder);
        // Hide is called only when the folder should be hidden and isn't already.
        bool hide = ShouldBeHidden(folder) && !folder.IsHidden();
        if (hide)
        {
            folder.Hide();
        }
        // Recurses into the child node with its matching catalog folder, carrying the same
        // overwrite flag.
        childFolder.Apply(folder, overwrite);
    }

    private void SyncChildFolders(CatalogFolder target, bool overwrite)
    {
        using (new Log.LogScope(StringResolver.GetString(-1851571089), Log.LogLevel.Debug))
        {
            RemoveObsoleteChildFolders(target);
            ApplyChildFolders(target, overwrite);
        }
    }
    #endregion

    #region apply -> data sources
    private void RemoveObsoleteDataSources(CatalogFolder target)
    {
        using (new Log.LogScope(StringResolver.GetString(-1851571198), Log.LogLevel.Debug))
        {
            foreach (DataSourceModel item in target.EnumerateDataSources())
            {
                DataSourceItem dataSource = (DataSourceItem)item;
                // A catalog data source is deleted when its path matches no key of dataSources.
                bool obsolete = !ContainsDataSource(dataSource.PathReference());
                if (obsolete)
                {
                    dataSource.Delete();
                }
            }
        }
    }

    private void CreateDataSources(CatalogFolder target, bool overwrite)
    {
        using (new Log.LogScope(StringResolver.GetString(-1851570745), Log.LogLevel.Debug))
        {
            foreach (DataSourceModel item in EnumerateDataSources())
            {
                DataSourceDefinitionBuilder dataSource = (DataSourceDefinitionBuilder)item;
                // With overwrite false only data sources missing from target are created; with
                // true every local one is created again. Each data source created here is then
                // hidden.
                bool create = overwrite || !target.ContainsDataSource(dataSource.Source());
                if (create)
                {
                    target.CreateDataSource(dataSource).Hide();
                }
            }
        }
    }

    private void SyncDataSources(CatalogFolder target, bool overwrite)
    {
        using (new Log.LogScope(StringResolver.GetString(-1851570797), Log.LogLevel.Debug))
        {
            RemoveObsoleteDataSources(target);
            CreateDataSources(target, overwrite);
        }
    }
    #endregion

    #region apply -> reports
    private void RemoveObsoleteReports(CatalogFolder target)
    {
        using (new Log.LogScope(StringResolver.GetString(-1851570777), Log.LogLevel.Debug))
        {
            foreach (IConfigSource item in target.EnumerateReports())
            {
                ConfigurationStore report = (ConfigurationStore)item;
                // Matching is by id alone, so a catalog report survives here only if some file in
                // this local folder carries the same id.
                bool obsolete = !ContainsReport(report.GetGuid());
                if (obsolete)
                {
                    report.Delete();
                }
            }
        }
    }

    /// <summary>
    /// Uses string inequality, which is ordinal and case-sensitive; two nulls count as equal.
    /// </summary>
    private static bool IsDifferent(string first, string second)
    {
        bool result = first != second;
        return result;
    }

    private void PublishReports(CatalogFolder target)
    {
        using (new Log.LogScope(StringResolver.GetString(-1851570833), Log.LogLevel.Debug))
        {
            foreach (IConfigSource item in EnumerateReports())
            {
                ConfigurationFile report = (ConfigurationFile)item;
                PublishReport(target, report);
            }
        }
    }

    private void PublishReport(CatalogFolder target, ConfigurationFile report)
    {
        using (new Log.LogScope(StringResolver.GetString(-1851570882), Log.LogLevel.Debug))
        {
            Log.LogInfo(StringResolver.GetString(-1851569177) + report.Key());
            // Three cases publish: an id absent from target is created; an id present with a
            // different Source value is removed and created; an id with the same source but a
            // different required name is removed and created. When both source and name match, the
            // catalog copy is left untouched.
            bool missing = !target.ContainsReport(report.GetId());
            if (missing)
            {
                PublishNewReport(target, report, false);
                return;
            }
            IConfigSource existing = target.GetReport(report.GetId());
            bool moved = report.Source().Value != existing.Source().Value;
            if (moved)
            {
                RepublishReport(target, report, false);
                return;
            }
            string name = report.GetRequiredName();
            string existingName = existing.GetRequiredName();
            bool changed = IsDifferent(name, existingName);
            if (changed)
            {
                RepublishReport(target, report, false);
                return;
            }
        }
    }

    private void PublishNewReport(CatalogFolder target, ConfigurationFile report, bool isRetry)
    {
        try
        {
            target.CreateReport(report);
        }
        catch (Exception ex)
        {
            Log.LogDebug(new object[] { StringResolver.GetString(-1851570493), ex });

            // Example: the first call has isRetry false, so a RetryableException with retryFailed
            // on triggers one more call with isRetry true; if that throws again the test fails and
            // the handler decides, giving at most two attempts.
            bool retry = IsRetryFailed() && ex is RetryableException && !isRetry;
            if (retry)
            {
                PublishNewReport(target, report, true);
                return;
            }
            // The handler receives the report's key; if it absorbs the error, PublishReports
            // continues with the next report.
            bool rethrow = GetErrorHandler() == null || !GetErrorHandler().HandleException(ex, new object[] { report.Key() });
            if (rethrow)
            {
                throw;
            }
        }
    }

    private void RepublishReport(CatalogFolder target, ConfigurationFile report, bool isRetry)
    {
        try
        {
            // Removes by id, then creates; a retry repeats both steps, removal included.
            target.RemoveReport(report.GetId());
            target.CreateReport(report);
        }
        catch (Exception ex)
        {
            Log.LogDebug(new object[] { StringResolver.GetString(-1851570493), ex });

            // Same single-retry rule as PublishNewReport: isRetry true on the second call blocks a
            // third attempt.
            bool retry = IsRetryFailed() && ex is RetryableException && !isRetry;
            if (retry)
            {
                RepublishReport(target, report, true);
                return;
            }
            bool rethrow = GetErrorHandler() == null || !GetErrorHandler().HandleException(ex, new object[] { report.Key() });
            if (rethrow)
            {
                throw;
            }
        }
    }

    private void SyncReports(CatalogFolder target)
    {
        using (new Log.LogScope(StringResolver.GetString(-1851570533), Log.LogLevel.Debug))
        {
            RemoveObsoleteReports(target);
            PublishReports(target);
        }
    }
    #endregion
}

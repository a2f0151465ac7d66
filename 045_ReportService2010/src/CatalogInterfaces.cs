using System;
using System.Collections.Generic;

/// <summary>
/// Kind of a catalog item, from its service type name (ItemTypeMapper).
/// </summary>
internal enum ItemKind
{
    Unknown,
    Directory,
    Report,
    DataSource
}

/// <summary>
/// Name of one item: the plain name, and the name with its file suffix.
/// </summary>
internal interface IItemPath
{
    string Value { get; }

    string FullPath { get; }
}

/// <summary>
/// Marks the local and catalog-side wrappers of one item.
/// </summary>
internal interface ICatalogItemAccessor
{
}

/// <summary>
/// A data source, local (.rds file) or in the catalog.
/// </summary>
internal interface DataSourceModel
{
}

/// <summary>
/// A report, local (report file) or in the catalog, matched by its id.
/// </summary>
internal interface IConfigSource
{
    IItemPath Source();

    string GetRequiredName();
}

/// <summary>
/// A folder, local (FolderNode) or in the catalog (CatalogFolder), with its subfolders, reports and data sources.
/// </summary>
internal interface ICatalogItem
{
    bool ContainsChildFolder(IItemPath name);

    ICatalogItem GetChildFolder(IItemPath name);

    IEnumerable<ICatalogItem> EnumerateChildFolders();

    bool ContainsReport(Guid id);

    IConfigSource GetReport(Guid id);

    IEnumerable<IConfigSource> EnumerateReports();

    bool ContainsDataSource(IItemPath name);

    DataSourceModel GetDataSource(IItemPath name);

    IEnumerable<DataSourceModel> EnumerateDataSources();
}

/// <summary>
/// One item of the report server catalog (CatalogItemHandle).
/// </summary>
internal interface CatalogEntry
{
    string ItemPath { get; }

    ItemKind Kind { get; }

    CatalogContext Service { get; }

    bool IsHidden { get; }

    void HideItem();

    void DeleteItem();

    void SetProperty(string name, string value);

    string GetProperty(string name);
}

/// <summary>
/// The report server catalog (ReportServiceProxy).
/// </summary>
internal interface CatalogContext
{
    CatalogEntry CreateFolder(string newFolderPath);

    CatalogEntry CreateReport(ConfigurationFile definition, string name);

    CatalogEntry CreateDataSource(DataSourceDefinitionBuilder definition, string name);

    void DeleteItem(string path);

    CatalogEntry FindItem(string path);

    IEnumerable<CatalogEntry> ListChildren(string folderPath, bool recursive = true);

    void SetProperty(string path, string name, string value);

    string GetProperty(string path, string name);
}

/// <summary>
/// A data source in the catalog.
/// </summary>
internal sealed class DataSourceItem : CatalogItemAdapter, DataSourceModel
{
    public DataSourceItem(string path, CatalogEntry entry)
        : base(DirectoryPath.CreatePlain(path), entry)
    {
    }
}

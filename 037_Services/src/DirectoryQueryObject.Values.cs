partial class DirectoryQueryObject
{
    public T GetValue<T>(string propertyName) => ReadValue<T>(propertyName);

    /// <summary>
    /// Reads the property from the bound entry; a search result reads its own loaded values first.
    /// </summary>
    protected virtual T ReadValue<T>(string propertyName) => GetProperty<T>(propertyName);
}

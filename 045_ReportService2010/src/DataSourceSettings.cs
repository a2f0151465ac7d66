/// <summary>
/// Mutable holder for a server, catalog, user name, password and Windows-credentials flag, read by
/// DataSourceDefinitionBuilder.LoadFrom to build the connection string and stored credentials.
/// Nothing is validated: strings left unset stay null and the flag stays false.
/// </summary>
internal sealed class DataSourceSettings
{
    private string dataSource;
    private string initialCatalog;
    private string userName;
    private string password;
    private bool windowsCredentials;

    public string DataSource()
    {
        return dataSource;
    }

    public void SetDataSource(string value)
    {
        dataSource = value;
    }

    public string InitialCatalog()
    {
        return initialCatalog;
    }

    public void SetInitialCatalog(string value)
    {
        initialCatalog = value;
    }

    public string UserName()
    {
        return userName;
    }

    public void SetUserName(string value)
    {
        userName = value;
    }

    public string Password()
    {
        return password;
    }

    public void SetPassword(string value)
    {
        password = value;
    }

    public bool WindowsCredentials()
    {
        return windowsCredentials;
    }

    public void SetWindowsCredentials(bool value)
    {
        windowsCredentials = value;
    }
}

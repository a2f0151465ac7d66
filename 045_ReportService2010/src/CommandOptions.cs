using System;
using System.Data.SqlClient;
using System.Net;

/// <summary>
/// Settings every task command reads: its log file, the report server and its account, and the SQL Server
/// instance and login its tasks run on.
/// </summary>
internal sealed class LogOptions : OptionSet
{
    public readonly ConfigSetting<string> LogFile = new ConfigSetting<string>("log", "Log file (console for the console)");
    public readonly ConfigSetting<string> serverUrl = new ConfigSetting<string>("server", "Report server URL");
    public readonly ConfigSetting<string> serverCredentials = new ConfigSetting<string>("user", "Report server account (DOMAIN\\user or user@domain)");
    public readonly ConfigSetting<string> Address = new ConfigSetting<string>("sqlserver", "SQL Server instance");
    public readonly ConfigSetting<string> Account = new ConfigSetting<string>("sqluser", "SQL Server login (Windows authentication when left out)");

    public LogOptions()
        : base("common", "Common settings")
    {
        Add(LogFile);
        Add(serverUrl);
        Add(serverCredentials);
        Add(Address);
        Add(Account);
    }
}

/// <summary>
/// Whether failures also go to the event log, and under which log and source.
/// </summary>
internal sealed class ToolOptions : OptionSet
{
    public readonly ConfigSetting<bool> verbose = new ConfigSetting<bool>("eventlog", "Write failures to the event log", false);
    public readonly ConfigSetting<string> defaultName = new ConfigSetting<string>("logname", "Event log name", "Application");
    public readonly ConfigSetting<string> defaultPath = new ConfigSetting<string>("source", "Event source name", EnvironmentHelper.GetExecutableName());

    public ToolOptions()
        : base("events", "Event log settings")
    {
        Add(verbose);
        Add(defaultName);
        Add(defaultPath);
    }
}

/// <summary>
/// The report server the catalog is reached on: its URL and account from the common settings, and the
/// account's password, protected for the current logon (DPAPI, base64).
/// </summary>
internal sealed class ServerConnection : OptionSet
{
    private readonly ConfigSetting<string> url;
    private readonly ConfigSetting<string> account;
    public readonly ConfigSetting<string> password = new ConfigSetting<string>("password", "Report server password, protected for this logon");

    public ServerConnection(ConfigSetting<string> url, ConfigSetting<string> account)
        : base("reportserver", "Report server account")
    {
        this.url = url;
        this.account = account;
        Add(password);
    }

    /// <summary>
    /// Without an account the process's own credentials are used.
    /// </summary>
    public Service GetService()
    {
        NetworkCredential credential = CredentialCache.DefaultNetworkCredentials;
        if (account.IsValueSet())
        {
            string user;
            string domain;
            EnvironmentHelper.SplitQualifiedName(account.GetValue(), out user, out domain);
            credential = new NetworkCredential(user, EnvironmentHelper.UnprotectString(password.GetValue()), domain);
        }
        return new Service(new Uri(url.GetValue()), credential);
    }

    internal sealed class Service
    {
        public Service(Uri address, NetworkCredential credential)
        {
            Address = address;
            Credential = credential;
        }

        public Uri Address { get; private set; }

        public NetworkCredential Credential { get; private set; }
    }
}

/// <summary>
/// The SQL Server instance and login from the common settings, with the login's password (protected for the
/// current logon) and the product's database: its client starts a named task there, an SQL Server Agent job,
/// and with a database given the data sources deployed to the catalog are pointed at it.
/// </summary>
internal sealed class FileWriter : OptionSet
{
    private readonly ConfigSetting<string> address;
    private readonly ConfigSetting<string> account;
    public readonly ConfigSetting<string> password = new ConfigSetting<string>("sqlpassword", "SQL Server password, protected for this logon");
    public readonly ConfigSetting<string> database = new ConfigSetting<string>("database", "Database the deployed data sources connect to");

    public FileWriter(ConfigSetting<string> address, ConfigSetting<string> account)
        : base("sql", "SQL Server login")
    {
        this.address = address;
        this.account = account;
        Add(password);
        Add(database);
    }

    public TaskClient GetClient()
    {
        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
        builder.DataSource = address.GetValue();
        builder.InitialCatalog = "msdb";
        builder.ApplicationName = DataSourceDefinitionBuilder.GetProductName();
        if (account.IsValueSet())
        {
            builder.UserID = account.GetValue();
            builder.Password = EnvironmentHelper.UnprotectString(password.GetValue());
        }
        else
        {
            builder.IntegratedSecurity = true;
        }
        return new TaskClient(builder.ConnectionString);
    }

    /// <summary>
    /// The report server's catalog; with a database given, its data sources connect to that database
    /// on this instance (with the login, or with Windows credentials when there is none).
    /// </summary>
    public CatalogContext OpenCatalog(ServerConnection.Service service)
    {
        if (!database.IsValueSet())
        {
            return new ReportServiceProxy(service.Address, service.Credential);
        }
        DataSourceSettings settings = new DataSourceSettings();
        settings.SetDataSource(address.GetValue());
        settings.SetInitialCatalog(database.GetValue());
        settings.SetWindowsCredentials(!account.IsValueSet());
        if (account.IsValueSet())
        {
            settings.SetUserName(account.GetValue());
            settings.SetPassword(EnvironmentHelper.UnprotectString(password.GetValue()));
        }
        return new ReportServiceProxy(service.Address, service.Credential, settings);
    }

    internal sealed class TaskClient
    {
        private readonly string connectionString;

        public TaskClient(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void Execute(string taskName)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand("dbo.sp_start_job", connection))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@job_name", taskName);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}

using System;
using System.Data.Entity;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.UsageStatistics.Entities;

/// <summary>
/// The statistics store: an EF6 context over the SQLite file UsageStatistics.db in the program's
/// Common folder, whose tables are made on first use. A session holds the context for one thread
/// (sessions nest); a writing session saves the changes when it ends.
/// </summary>
internal sealed class StatisticsContext : DbContext, IStatisticsContext, IStatisticsSettingsContext
{
    public const string DatabaseFileName = "UsageStatistics.db";

    private const string Schema =
        "CREATE TABLE IF NOT EXISTS Investigations (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserSid TEXT, Duration REAL NOT NULL, EndDate DATETIME NOT NULL, DaysRange INTEGER NOT NULL);" +
        "CREATE TABLE IF NOT EXISTS Computers (Id INTEGER PRIMARY KEY AUTOINCREMENT, HostName TEXT, OSVersion TEXT, Role INTEGER NOT NULL);" +
        "CREATE TABLE IF NOT EXISTS Origins (Id INTEGER PRIMARY KEY AUTOINCREMENT, Message TEXT, Type INTEGER NOT NULL, Severity INTEGER NOT NULL, " +
        "InvestigationId INTEGER NOT NULL REFERENCES Investigations(Id), ComputerId INTEGER NOT NULL REFERENCES Computers(Id));" +
        "CREATE TABLE IF NOT EXISTS Settings (Name TEXT PRIMARY KEY, Value TEXT);";

    static StatisticsContext()
    {
        // The tables are made here, not by EF, and EF is pointed at the SQLite provider.
        // (The resolver goes in before SetInitializer, which already loads EF's configuration.)
        DbConfiguration.Loaded += (sender, args) => args.AddDependencyResolver(new SqliteDependencyResolver(), true);
        Database.SetInitializer<StatisticsContext>(null);
    }

    public StatisticsContext(IApplicationDirectory applicationDirectory)
        : base(OpenDatabase(Path.Combine(applicationDirectory.CommonFolder, DatabaseFileName)), true)
    {
    }

    // EF fills these sets when the context is made.
    public IDbSet<StatisticsInvestigation> Investigations { get; set; }

    public IDbSet<StatisticsOrigin> Origins { get; set; }

    public IDbSet<StatisticsComputer> Computers { get; set; }

    public IDbSet<StatisticsSettingsProperty> StatisticsSettings { get; set; }

    public IDisposable BeginSettingsSession(bool flag)
    {
        Monitor.Enter(this);
        return new Session(this, flag);
    }

    private static SQLiteConnection OpenDatabase(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        var connection = new SQLiteConnection("Data Source=" + path);
        connection.Open();
        using (var command = connection.CreateCommand())
        {
            command.CommandText = Schema;
            command.ExecuteNonQuery();
        }

        return connection;
    }

    private sealed class Session : IDisposable
    {
        private readonly StatisticsContext context;
        private readonly bool save;
        private bool disposed;

        public Session(StatisticsContext context, bool save)
        {
            this.context = context;
            this.save = save;
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            try
            {
                if (save)
                    context.SaveChanges();
            }
            finally
            {
                Monitor.Exit(context);
            }
        }
    }
}

/// <summary>
/// Gives EF the SQLite EF6 provider factory for the statistics store's connections.
/// </summary>
internal sealed class ProviderFactoryResolver : System.Data.Entity.Infrastructure.IDbProviderFactoryResolver
{
    public static readonly ProviderFactoryResolver Instance = new ProviderFactoryResolver();

    private ProviderFactoryResolver()
    {
    }

    public System.Data.Common.DbProviderFactory ResolveProviderFactory(System.Data.Common.DbConnection connection)
    {
        return System.Data.SQLite.EF6.SQLiteProviderFactory.Instance;
    }
}

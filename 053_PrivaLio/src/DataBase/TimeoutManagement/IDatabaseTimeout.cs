namespace PrivaLio.Database.TimeoutManagement
{
    /// <summary>
    /// Timeouts, in seconds, for SQL Server connections and commands.
    /// </summary>
    public interface IDatabaseTimeout
    {
        int ConnectionTimeout { get; }

        int OperationTimeout { get; }
    }
}

namespace PrivaLio.SqlServerManagement
{
    /// <summary>
    /// A management channel to one SQL Server instance.
    /// </summary>
    public interface ManagementBase
    {
        WMIProviderArchitecture ProviderArchitecture { get; set; }

        string ServerName { get; }

        string SqlServiceDisplayName { get; }

        void Connect(string serverName, string userName, string password);

        void CheckWMIProviderAvailability();

        bool IsServerProtocolEnabled(ServerProtocolType protocol);

        void EnableServerProtocol(ServerProtocolType protocol, bool enable);

        void RestartSqlServerService();
    }
}

namespace SCMLib.Properties
{
    /// <summary>
    /// Names of the event logs the collection reads: the classic logs and the Windows Server
    /// channels of the audited roles.
    /// </summary>
    internal static class LogNames
    {
        public const string Application = "Application";
        public const string Security = "Security";
        public const string System = "System";
        public const string Setup = "Setup";
        public const string Dns = "DNS Server";
        public const string DNSLog = "Microsoft-Windows-DNSServer/Audit";
        public const string Dhcp = "DhcpAdminEvents";
        public const string DHCPLog = "Microsoft-Windows-Dhcp-Server/Operational";
        public const string TaskScheduler = "Microsoft-Windows-TaskScheduler/Operational";
        public const string Etw = "Microsoft-Windows-Security-Auditing";
    }
}

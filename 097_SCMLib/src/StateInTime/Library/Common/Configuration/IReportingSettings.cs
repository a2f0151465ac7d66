/*
 * Read-only reporting settings: enabled flag, SQL Server instance, database name, a Windows
 * authentication flag, and user credentials.
 */
namespace SCMLib.StateInTime.Library.Common.Configuration
{
    public interface IReportingSettings
    {
        bool Enabled { get; }
        bool WindowsAuthentication { get; }
        string Database { get; }
        string SqlServerInstance { get; }
        string UserName { get; }
        string Password { get; }
    }
}

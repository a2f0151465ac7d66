/*
 * Classifies events as Logon, Logoff or Unknown; Unknown is the default value 0.
 */
namespace LogonSessionManagement.Interfaces
{
    public enum EventType
    {
        Unknown,
        Logon,
        Logoff
    }
}

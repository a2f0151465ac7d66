namespace Ellavan.ALE.DomainModel.Examining.Events
{
    /// <summary>
    /// Logon type number of event 4625.
    /// </summary>
    public enum LogonType
    {
        Interactive = 2,

        Service = 5,

        Unlock = 7,

        RemoteInteractive = 10
    }
}

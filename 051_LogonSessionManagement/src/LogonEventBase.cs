/*
 * Abstract logon event that adds a lazily built network source to the shared event model.
 * GetNetworkSource creates the NetworkSourceInfo once through the overridable CreateNetworkSource
 * and then returns the cached instance. The three protected getters each read one named extra
 * field from the event record and return null when that field is absent.
 */
using LogonSessionManagement.Interfaces.Events;

internal abstract class LogonEventBase : LogonEventModel, ILogonEvent, ILogonEventData
{
  protected LogonEventBase(string computerNode, LogonSessionManagement.Events.EventLogRecord eventRecord)
    : base(computerNode, eventRecord)
  {
  }

  private NetworkSourceInfo m_From;

  public NetworkSourceInfo GetNetworkSource()
  {
    if (this.m_From == null)
      this.m_From = this.CreateNetworkSource();
    return this.m_From;
  }

  protected virtual NetworkSourceInfo CreateNetworkSource()
  {
    // The from-address field is preferred, and the IP field is used only when the from-address is
    // null or empty.
    return new NetworkSourceInfo
    {
      FromAddress = !string.IsNullOrEmpty(this.GetFromAddress()) ? this.GetFromAddress() : this.GetIpAddress(),
      MAC = this.GetMacAddress()
    };
  }

  protected string GetMacAddress()
  {
    string str;
    return !this.eventRecord.TryGetUnknownData(StringTable.lo(342293486), out str) ? (string) null : str;
  }

  protected string GetIpAddress()
  {
    string str;
    return !this.eventRecord.TryGetUnknownData(StringTable.lo(342293476), out str) ? (string) null : str;
  }

  protected string GetFromAddress()
  {
    string str;
    return !this.eventRecord.TryGetUnknownData(StringTable.lo(342293497), out str) ? (string) null : str;
  }
}

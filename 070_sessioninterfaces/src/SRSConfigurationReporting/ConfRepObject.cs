/*
 * Holds one configuration object's session, type, name, GUID, path and SID as plain get/set state.
 * SaveChangesToDatabase and SaveSnapshotToDatabase fill it from grouped property values before
 * writing it.
 */
namespace sessioninterfaces.SRSConfigurationReporting;

public class ConfRepObject : IConfRepObject
{
  private IConfRepSession adSession;
  private string sType;
  private string sGuid;
  private string sName;
  private string sPath;
  private string sSid;

  /// <summary>
  /// Takes a concrete ConfRepSession but stores it as IConfRepSession, so the Session setter can
  /// later hold any implementation.
  /// </summary>
  public ConfRepObject(
    ConfRepSession adSession,
    string sObjectType,
    string sObjectName,
    string sObjectGUID,
    string sObjectPath,
    string sObjectSid)
  {
    this.adSession = (IConfRepSession) adSession;
    this.sType = sObjectType;
    this.sName = sObjectName;
    this.sGuid = sObjectGUID;
    this.sPath = sObjectPath;
    this.sSid = sObjectSid;
  }

  /// <summary>
  /// Sets every string to empty and creates a new ConfRepSession, so a fresh object has no null
  /// members.
  /// </summary>
  public ConfRepObject()
  {
    this.adSession = (IConfRepSession) new ConfRepSession();
    this.sType = string.Empty;
    this.sName = string.Empty;
    this.sGuid = string.Empty;
    this.sPath = string.Empty;
    this.sSid = string.Empty;
  }

  public IConfRepSession Session
  {
    get => this.adSession;
    set => this.adSession = value;
  }

  public string ObjectType
  {
    get => this.sType;
    set => this.sType = value;
  }

  public string ObjectName
  {
    get => this.sName;
    set => this.sName = value;
  }

  public string ObjectGUID
  {
    get => this.sGuid;
    set => this.sGuid = value;
  }

  public string ObjectPath
  {
    get => this.sPath;
    set => this.sPath = value;
  }

  public string ObjectSid
  {
    get => this.sSid;
    set => this.sSid = value;
  }
}

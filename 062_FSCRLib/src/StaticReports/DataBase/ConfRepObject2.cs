/*
 * Record of one scanned object: its type, name, GUID, path, SID and session. Name and path are
 * kept as UTF-8 byte arrays, converted on every get and set. Size gives an approximate byte count
 * of the stored fields.
 */
using System.Data;
using System.Data.SQLite;
using System.Text;
using sessioninterfaces.SRSConfigurationReporting;

namespace FSCRLib.StaticReports.DataBase
{
  internal class ConfRepObject2 : IConfRepObject2, IConfRepObject
  {
    private string _objGUID;
    private byte[] _objName;
    private byte[] _objPath;
    private string _objSid;
    private string _objType;
    private IConfRepSession _session;

    public virtual int Size
    {
      get
      {
        // The GUID counts two per character, the name and path count their UTF-8 byte length, and
        // the SID and type count one per character; the session adds nothing. A 36-character GUID,
        // a 10-byte name and a 20-byte path give 72+10+20=102 before the SID and type.
        int num = 0;
        if (this._objGUID != null)
          num += 2 * this._objGUID.Length;
        if (this._objName != null)
          num += this._objName.Length;
        if (this._objPath != null)
          num += this._objPath.Length;
        if (this._objSid != null)
          num += this._objSid.Length;
        if (this._objType != null)
          num += this._objType.Length;
        return num;
      }
    }

    public string ObjectGUID
    {
      get => this._objGUID;
      set => this._objGUID = value;
    }

    public string ObjectName
    {
      // Reading this before it is set throws, because GetString rejects a null array; setting null
      // throws from GetBytes too.
      get => Encoding.UTF8.GetString(this._objName);
      set => this._objName = Encoding.UTF8.GetBytes(value);
    }

    public string ObjectPath
    {
      get => Encoding.UTF8.GetString(this._objPath);
      set => this._objPath = Encoding.UTF8.GetBytes(value);
    }

    public string ObjectSid
    {
      get => this._objSid;
      set => this._objSid = value;
    }

    public string ObjectType
    {
      get => this._objType;
      set => this._objType = value;
    }

    public IConfRepSession Session
    {
      get => this._session;
      set => this._session = value;
    }
  }
}

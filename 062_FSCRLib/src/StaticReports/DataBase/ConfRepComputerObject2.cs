/*
 * Extends the object record with a computer name and counts that name in Size.
 */
using System.Data.SQLite;
using sessioninterfaces.SRSConfigurationReporting;

namespace FSCRLib.StaticReports.DataBase
{
  internal class ConfRepComputerObject2 : ConfRepObject2, IConfRepComputerObject
  {
    private string _computerName;

    public ConfRepComputerObject2(
      ConfRepSession session,
      string objType,
      string objName,
      string objGUID,
      string objPath,
      string objSid,
      string computerName)
    {
      // These are assigned through the properties, so the base stores the name and path as UTF-8
      // bytes.
      this.Session = (IConfRepSession) session;
      this.ObjectType = objType;
      this.ObjectName = objName;
      this.ObjectGUID = objGUID;
      this.ObjectPath = objPath;
      this.ObjectSid = objSid;
      this.ComputerName = computerName;
    }

    public string ComputerName
    {
      get => this._computerName;
      set => this._computerName = value;
    }

    public override int Size
    {
      get
      {
        // Adds two per character of the name, the same rate the base uses for the GUID; a base of
        // 40 plus the name "SRV01" gives 50.
        return this._computerName == null ? base.Size : base.Size + 2 * this._computerName.Length;
      }
    }
  }
}

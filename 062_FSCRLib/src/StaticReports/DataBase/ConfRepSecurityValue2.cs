/*
 * Read-only holder for one ACL: base ACL information, an inherited flag and the security entries.
 */
using System.Collections.Generic;
using sessioninterfaces.SRSConfigurationReporting;

namespace FSCRLib.StaticReports.DataBase
{
  internal class ConfRepSecurityValue2 : IConfRepSecurityValue2
  {
    private IBaseAclInfo _baseAclInfo;
    private bool _inherited;
    private IEnumerable<IConfRepSecurityEntry> _securityEntries;

    public ConfRepSecurityValue2(
      IBaseAclInfo objDaclInfo,
      bool inherited,
      IEnumerable<IConfRepSecurityEntry> securityEntries)
    {
      this._baseAclInfo = objDaclInfo;
      this._inherited = inherited;
      this._securityEntries = securityEntries;
    }

    public IBaseAclInfo BaseACL => this._baseAclInfo;

    public bool Inherited => this._inherited;

    public IEnumerable<IConfRepSecurityEntry> SecurityEntries => this._securityEntries;

    /// <summary>
    /// Size comes only from the base ACL information, so the entries add nothing; a null base ACL
    /// information makes this throw.
    /// </summary>
    public int Size => this._baseAclInfo.Size;
  }
}

/*
 * Bundles one object record with its property values and up to three security values: DACL, SACL
 * and a combined NTFS-plus-share DACL. Size adds the record's size to the size of each security
 * value that is present.
 */
using System.Collections.Generic;
using sessioninterfaces.SRSConfigurationReporting;

namespace FSCRLib.StaticReports.DataBase
{
  internal class ConfRepObjectValue2 : IConfRepObjectValue2
  {
    private IConfRepObject2 _confRepObj;
    private IConfRepSecurityValue2 _daclValue;
    private IConfRepSecurityValue2 _daclWithShareLevelValue;
    private ICollection<IConfRepObjectPropertyValue> _propertyValues;
    private IConfRepSecurityValue2 _saclValue;

    public ConfRepObjectValue2(
      IConfRepObject2 objRecord,
      ICollection<IConfRepObjectPropertyValue> propValues,
      IConfRepSecurityValue2 daclValue,
      IConfRepSecurityValue2 saclValue,
      IConfRepSecurityValue2 ntfsAndShareLevelValue)
    {
      this._confRepObj = objRecord;
      this._propertyValues = propValues;
      this._daclValue = daclValue;
      this._saclValue = saclValue;
      // The last constructor argument, ntfsAndShareLevelValue, is what DaclWithShareLevelValue
      // returns.
      this._daclWithShareLevelValue = ntfsAndShareLevelValue;
    }

    public IConfRepObject2 ConfRepObject
    {
      get => this._confRepObj;
      set => this._confRepObj = value;
    }

    public IConfRepSecurityValue2 DACLValue
    {
      get => this._daclValue;
      set => this._daclValue = value;
    }

    public ICollection<IConfRepObjectPropertyValue> PropertyValues
    {
      get => this._propertyValues;
      set => this._propertyValues = value;
    }

    public IConfRepSecurityValue2 SACLValue
    {
      get => this._saclValue;
      set => this._saclValue = value;
    }

    public IConfRepSecurityValue2 DaclWithShareLevelValue
    {
      get => this._daclWithShareLevelValue;
      set => this._daclWithShareLevelValue = value;
    }

    public int Size
    {
      get
      {
        // The record must be non-null because its Size is read unconditionally, while null
        // security values add nothing and property values are never counted. A record of 100, a
        // DACL of 40, no SACL and a share-level value of 60 give 200.
        int size = this._confRepObj.Size;
        if (this._daclValue != null)
          size += this._daclValue.Size;
        if (this._saclValue != null)
          size += this._saclValue.Size;
        if (this._daclWithShareLevelValue != null)
          size += this._daclWithShareLevelValue.Size;
        return size;
      }
    }
  }
}

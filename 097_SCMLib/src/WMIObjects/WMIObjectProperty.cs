/*
 * Holds one property as a name, a current string value and a separately stored old value. The copy
 * constructor carries all three over, while the two-argument constructor leaves the old value null
 * until SetStrOldValue sets it.
 */
using System;
using System.Management;

namespace SCMLib.WMIObjects
{
    [Serializable]
    public class WMIObjectProperty
    {
      private string _propertyName;
      private string _propertyValue;
        private string _propertyOldValue;
      
      /// <summary>
      /// A property with no name or value yet (a slot a lookup fills).
      /// </summary>
      public WMIObjectProperty()
      {
      }

      public WMIObjectProperty(string strPropName, string strPropValue)
      {
        _propertyName =  strPropName;
        _propertyValue = strPropValue;
      }

      /// <summary>
      /// Reads the argument's fields directly, so passing null throws NullReferenceException.
      /// </summary>
      public WMIObjectProperty(WMIObjectProperty property)
     {
         _propertyName =  property._propertyName;
         _propertyValue = property._propertyValue;
         _propertyOldValue = property._propertyOldValue;
     }

      public string GetStrName()
      {
        return _propertyName;
      }

      public string GetStrValue()
      {
        return _propertyValue;
      }

      public string GetStrOldValue()
      {
        return _propertyOldValue;
      }

      /// <summary>
      /// Only the old value can change after construction; the constructors fix the name and
      /// current value.
      /// </summary>
      public void SetStrOldValue(string strOldValue)
      {
          _propertyOldValue = strOldValue;
      }
    }
}

/*
 * Wraps an SPFeature to read and write its named feature properties.
 */
using Microsoft.SharePoint;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit.Wrappers
{
  internal class FeatureWrapper : WrapperTemplate<SPFeature>
  {
    public FeatureWrapper(SPFeature feature)
      : base(feature)
    {
    }

    private static SPFeatureProperty GetProperty(SPFeaturePropertyCollection collection, string propertyName)
    {
        return collection[propertyName];
    }
    public string GetPropertyValue(string name)
    {
      return GetProperty(Get().Properties, name).Value;
    }
    public void SetPropertyValue(string name, string value)
    {
      var col = Get().Properties;
      GetProperty(col, name).Value = value;
      // Saves the property collection after the value changes, so the write is stored with the
      // feature.
      col.Update();
    }
  }
}

using System.Linq;
using System.Reflection;
using Microsoft.SharePoint;

namespace Ellavan.SharePoint.Audit.Sit
{
  // Класс-провайдер. Treats ShareByLinkEnabled property of SPSite with reflection. Property is implemented
  // by a different SharePoint versions and therefore make new code.
  internal class ShareByLinkEnabledPropertyProvider
  {
    private static readonly PropertyInfo info;

    private static readonly bool hasProperty;

    /// <summary>
    /// The property exists only in some platform builds, so it is found by reflection once per
    /// AppDomain.
    /// </summary>
    static ShareByLinkEnabledPropertyProvider()
    {
      var i = typeof(SPSite).GetProperties().FirstOrDefault(p => p.Name == "ShareByLinkEnabled");
      if (i != null)
      {
        info = i;
        hasProperty = true;
      }
    }

    public bool GetValue(SPSite site)
    {
      // Reports false when the property is absent instead of failing.
      return hasProperty && (bool)info.GetValue(site, null);
    }
  }
}

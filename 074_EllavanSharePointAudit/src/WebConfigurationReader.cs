/*
 * Lets Common.Logging read its configuration sections through WebConfigurationManager, from the
 * web application's configuration.
 */
using System.Web.Configuration;
using Common.Logging;

namespace Ellavan.SharePoint.Audit
{
  internal class WebConfigurationReader : IConfigurationReader
  {
    #region IConfigurationReader Members

    public object GetSection(string sectionName)
    {
      return WebConfigurationManager.GetSection(sectionName);
    }

    #endregion
  }
}

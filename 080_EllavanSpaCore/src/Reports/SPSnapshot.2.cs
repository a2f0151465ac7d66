using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Core.Reports
{
    /// <summary>
    /// The snapshot's data sets: farm, web applications, site collections and servers, each a JSON
    /// data set under the file name its parameters give.
    /// </summary>
    public partial class SPSnapshot
    {
        public IDataSetAccessor<FarmData> GetFarmData()
        {
            return GetData<FarmData>(_parameters.FarmFileName);
        }

        public IDataSetAccessor<WebAppData> GetWebAppsData()
        {
            return GetData<WebAppData>(_parameters.WebAppsFileName);
        }

        public IDataSetAccessor<SiteData> GetSitesData()
        {
            return GetData<SiteData>(_parameters.SiteCollectionsFileName);
        }

        public IDataSetAccessor<ServerData> GetServersData()
        {
            return GetData<ServerData>(_parameters.ServersFileName);
        }

        private IDataSetAccessor<T> GetData<T>(string fileName) where T : class
        {
            return _snapshotDs.GetDataAccessor<T>(fileName, GetDefaultSerializer<T>(), DataSetUtils.GetDefaultTextTraits()).DataSetAccessor;
        }
    }
}

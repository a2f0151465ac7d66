/*
 * Implements IPropertyStorage by fetching a feature through SharePointObjectManager and reading or
 * writing a named string property on it through FeatureWrapper.
 */
using System;
using Common.Logging;
using Ellavan.SharePoint.Audit.Wrappers;

namespace Ellavan.SharePoint.Audit
{
    internal class PropertyStorageModel : IPropertyStorage
    {
        private readonly SharePointObjectManager dataManager;

        public PropertyStorageModel(SharePointObjectManager dataManager)
        {
            this.dataManager = dataManager;
        }

        public string GetPropertyValue(Guid featureId, string propertyName)
        {
            var feature = new FeatureWrapper(this.dataManager.GetFeature(GlobalParameters.FarmFeatureId));
            return feature.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Each call fetches the feature again; no wrapper or value is kept between calls.
        /// </summary>
        public void SetPropertyValue(Guid featureId, string propertyName, string value)
        {
            var feature = new FeatureWrapper(this.dataManager.GetFeature(featureId));
            feature.SetPropertyValue(propertyName, value);
        }
    }
}

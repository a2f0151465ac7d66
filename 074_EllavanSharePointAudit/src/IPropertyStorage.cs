/*
 * Stores string properties keyed by feature id and name; ConfigurationHolder uses the farm feature
 * id.
 */
using System;

namespace Ellavan.SharePoint.Audit
{
    internal interface IPropertyStorage
    {
        string GetPropertyValue(Guid featureId, string propertyName);

        void SetPropertyValue(Guid featureId, string propertyName, string value);
    }
}

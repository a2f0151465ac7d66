/*
 * Holds one row linking a numeric property value id to the property's original name and its
 * friendly display name, all set once through the constructor.
 */
using System.Data.SqlClient;

namespace sessioninterfaces.SRSConfigurationReporting.DatabaseTables
{
    public class ConfObjectPopertyRow
    {
        public int propertyValueId;
        public string originalPropertyName;
        public string friendlyPropertyName;

        public ConfObjectPopertyRow(int id, string original, string friendly)
        {
            propertyValueId = id;
            originalPropertyName = original;
            friendlyPropertyName = friendly;
        }
    }
}

/*
 * Holds one property row: a numeric value id paired with the property's original name and its
 * friendly name.
 */
namespace SCMLib.StateInTime.StateInTimeUpload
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

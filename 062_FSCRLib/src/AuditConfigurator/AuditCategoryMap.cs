using System.Collections.Generic;

namespace FSCRLib.AuditConfigurator
{
    /// <summary>
    /// Map of audit categories and their settings.
    /// </summary>
    [System.Serializable]
    public class AuditCategoryMap
    {
        // Serialization fails if we use a property, so this is a field.
        private List<AuditState> map = new List<AuditState>();

        /// <summary>
        /// Creates an empty instance.
        /// </summary>

        public AuditCategoryMap()
        {
        }

        /// <summary>
        /// Creates an instance and initializes the Map collection using the given collection object.
        /// </summary>
        /// <param name="map"></param>
        public AuditCategoryMap(IEnumerable<AuditState> map)
        {
            // A null argument throws, because AddRange does not accept null.
            this.map.AddRange(map);
        }

        /// <summary>
        /// Categories map (only audit-enabled categories as a key).
        /// </summary>
        public ICollection<AuditState> Map
        {
            get
            {
                // The field can be null after deserialization, so it is recreated on first access
                // and Map never returns null.
                if (map == null)
                {
                    map = new List<AuditState>();
                }
                return map;
            }
        }
    }
}

/*
 * Supplies one shared loader for host plan state, built on ConfigLoader with data version 0 and a
 * nested serializer provider. The provider registers an XmlSerializer for Version0.HostPlanState
 * as both the current and the legacy type. Instance creates the loader on first access and returns
 * that same object afterwards.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using SCMLib.ConfigVersion;
using SCMLib.NMC.PlanState.Version0;

namespace SCMLib.NMC.PlanState
{
    public class HostPlanStateLoader : ConfigLoader<HostPlanState>
    {
        /// <summary>Files are written as version 0 of the data.</summary>
        private HostPlanStateLoader()
            : base(0, new HostPlanStateSerializerProvider())
        {
        }

        private sealed class HostPlanStateSerializerProvider : ConfigSerializerProvider
        {
            public HostPlanStateSerializerProvider()
            {
                // Fills the inherited provider fields; the serializer map is keyed by the type it
                // handles.
                serializers = new Dictionary<System.Type, XmlSerializer>();
                currentType = typeof(Version0.HostPlanState);
                var serializer = new XmlSerializer(currentType);
                serializers[currentType] = serializer;

                // Legacy and current type are the same, so this assignment replaces the entry
                // stored above and the map ends with a single serializer.
                legacyType = typeof(Version0.HostPlanState);
                var serializer2 = new XmlSerializer(legacyType);
                serializers[legacyType] = serializer2;
            }
        }

        private static HostPlanStateLoader instance;
        public static HostPlanStateLoader Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new HostPlanStateLoader();
                }
                return instance;
            }
        }
    }
}

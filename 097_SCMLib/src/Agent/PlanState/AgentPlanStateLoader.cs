/*
 * Gives agent plan state one shared loader, built on ConfigLoader with data version 0. Its nested
 * provider registers one XmlSerializer for the current plan-state type and one for the Version0
 * legacy type, keyed by type in a dictionary.
 */
using SCMLib.ConfigVersion;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SCMLib.Agent.PlanState.Version0;

namespace SCMLib.Agent.PlanState
{
    public class AgentPlanStateLoader : ConfigLoader<AgentPlanState>
    {
        /// <summary>Files are written as version 0 of the data.</summary>
        private AgentPlanStateLoader()
            : base(0, new SerializerProvider())
        {
        }

        private static AgentPlanStateLoader instance;

        public static AgentPlanStateLoader Instance
        {
            // Creates the loader on the first read and returns that same instance on every later
            // read.
            get => instance ?? (instance = new AgentPlanStateLoader());
        }

        /// <summary>
        /// The constructor fills the base provider's serializers, currentType and legacyType
        /// fields, so each serializer is built once, when the loader is built.
        /// </summary>
        private sealed class SerializerProvider : ConfigSerializerProvider
        {
            public SerializerProvider()
            {
                serializers = new Dictionary<Type, XmlSerializer>();

                currentType = typeof(AgentPlanState);
                var serializer = new XmlSerializer(currentType, new[] { typeof(AgentPlanState) });
                serializers[currentType] = serializer;

                legacyType = typeof(Version0.AgentPlanState);
                var legacySerializer = new XmlSerializer(legacyType, new[] { typeof(Version0.AgentPlanState) });
                serializers[legacyType] = legacySerializer;
            }
        }
    }
}

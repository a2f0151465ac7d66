/*
 * Provides a single, lazily created loader for agent plan configuration, built on ConfigLoader
 * with version 3 and a private serializer provider. The provider builds an XmlSerializer for each
 * of the four plan config versions and stores them in a dictionary keyed by config type. It marks
 * Version3 as the current type and Version2 as the legacy type.
 */
using System;
using System.Collections.Generic;
using SCMLib.ConfigVersion;

namespace SCMLib.Agent.PlanConfig
{
    public class AgentPlanConfigLoader : ConfigLoader<Version3.AgentPlanConfig>
	{
        /// <summary>Files are written as version 3 of the data.</summary>
        private AgentPlanConfigLoader()
            : base(3, new SerializerProvider())
        {
        }

        /// <summary>
        /// Stays null until Instance is first read.
        /// </summary>
        static AgentPlanConfigLoader instance = null;

        /// <summary>
        /// Registers one XmlSerializer per plan config version; Version3 is the current type,
        /// Version2 the legacy type, and Version0/Version1 are only reachable through the dictionary.
        /// </summary>
        private sealed class SerializerProvider : ConfigSerializerProvider
		{
			public SerializerProvider()
			{
				// Keys are the per-version config classes; because entries are set through the
				// indexer, a repeated type would replace the earlier serializer instead of
				// throwing.
				this.serializers = new System.Collections.Generic.Dictionary<Type, System.Xml.Serialization.XmlSerializer>();

				this.currentType = typeof(Version3.AgentPlanConfig);
				System.Xml.Serialization.XmlSerializer currentSerializer = new System.Xml.Serialization.XmlSerializer(this.currentType);
				this.serializers[this.currentType] = currentSerializer;

                System.Type oldType = typeof(Version1.AgentPlanConfig);
				System.Xml.Serialization.XmlSerializer oldSerializer = new System.Xml.Serialization.XmlSerializer(oldType);
				this.serializers[oldType] = oldSerializer;
				this.serializers[typeof(Version0.AgentPlanConfig)] = new System.Xml.Serialization.XmlSerializer(typeof(Version0.AgentPlanConfig));

                this.legacyType = typeof(Version2.AgentPlanConfig);
				System.Xml.Serialization.XmlSerializer legacySerializer = new System.Xml.Serialization.XmlSerializer(this.legacyType);
				this.serializers[this.legacyType] = legacySerializer;
			}
		}

        public static AgentPlanConfigLoader Instance
        {
            get
            {
                // The first read creates the loader; every later read returns that same object.
                if (null == instance)
                {
                    instance = new AgentPlanConfigLoader();
                }

                return instance;
            }
        }
    }
}

/*
 * Singleton loader for agent configuration, built on ConfigLoader with data version 0. Its
 * serializer provider registers the version-0 AgentConfig as both the current and the legacy type;
 * because they are the same type, the second entry replaces the first.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using SCMLib.Agent.Config.Version0;
using ConfigVersion0 = SCMLib.Agent.Config.Version0;
using SCMLib.ConfigVersion;

namespace SCMLib.Agent.Config
{
    public class AgentConfigLoader : ConfigLoader<AgentConfig>
    {
        /// <summary>Files are written as version 0 of the data.</summary>
        private AgentConfigLoader()
            : base(0, new SerializerProvider())
        {
        }

        private sealed class SerializerProvider : ConfigSerializerProvider
        {
            public SerializerProvider()
            {
                this.serializers = new Dictionary<System.Type, XmlSerializer>();

                currentType = typeof(ConfigVersion0.AgentConfig);
                XmlSerializer currentSerializer = new XmlSerializer(currentType);
                serializers[currentType] = currentSerializer;

                legacyType = typeof(ConfigVersion0.AgentConfig);
                XmlSerializer legacySerializer = new XmlSerializer(legacyType);
                serializers[legacyType] = legacySerializer;
            }
        }

        /// <summary>
        /// Created on the first Instance read and shared after that; the private constructor means
        /// no second instance can be made.
        /// </summary>
        static AgentConfigLoader aao;

        public static AgentConfigLoader Instance
        {
            get
            {
                if (aao == null)
                {
                    aao = new AgentConfigLoader();                    
                }

                return aao;
            }
        }
    }
}

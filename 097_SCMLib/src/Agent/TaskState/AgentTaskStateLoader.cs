/*
 * Gives agent task state one shared loader on ConfigLoader with data version 0. Its provider
 * registers XmlSerializers for the current task-state type and the Version0 legacy type.
 */
using SCMLib.Agent.TaskState.Version0;
using SCMLib.ConfigVersion;
using SCMLib.ServerSessions;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SCMLib.Agent.TaskState
{
    public class AgentTaskStateLoader : ConfigLoader<AgentTaskState>
    {
        /// <summary>Files are written as version 0 of the data.</summary>
        private AgentTaskStateLoader()
            : base(0, new SerializerProvider())
        {
        }

        private static AgentTaskStateLoader instance;

        public static AgentTaskStateLoader Instance
        {
            // Creates the loader on the first read and reuses it after that.
            get => instance ?? (instance = new AgentTaskStateLoader());
        }

        private sealed class SerializerProvider : ConfigSerializerProvider
        {
            public SerializerProvider()
            {
                serializers = new Dictionary<Type, XmlSerializer>();

                currentType = typeof(AgentTaskState);
                // BaseTaskState is passed as an extra type, so this serializer also knows that
                // type when it reads and writes XML.
                var serializer = new XmlSerializer(currentType, new[] { typeof(BaseTaskState) });
                serializers[currentType] = serializer;

                legacyType = typeof(Version0.AgentTaskState);
                // The legacy serializer is given no extra types.
                var legacySerializer = new XmlSerializer(legacyType);
                serializers[legacyType] = legacySerializer;
            }
        }
    }
}

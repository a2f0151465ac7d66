/*
 * Reads and writes remote agent state files as version 1. Its serializer provider registers
 * XmlSerializers for both the current Version1 state type and the legacy Version0 type, so the
 * keeper's SaveToFile and LoadFromFileAndUpdate calls go through one shared Instance.
 */
using SCMLib.ConfigVersion;
using System;
using System.Collections.Generic;

namespace SCMLib.ServerSessions.AgentState
{
	public class RemoteAgentStateLoader : ConfigLoader<Version1.RemoteAgentState>
	{
		/// <summary>
		/// Files are written as version 1, the current state type.
		/// </summary>
		public RemoteAgentStateLoader()
			: base(1, new ConfigSerializerProviderClass())
		{
		}

		/// <summary>
		/// Created on first access, then reused.
		/// </summary>
		public static RemoteAgentStateLoader Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new RemoteAgentStateLoader();
				}
				return instance;
			}
		}

		private static RemoteAgentStateLoader instance;

		private sealed class ConfigSerializerProviderClass : ConfigSerializerProvider
		{
			public ConfigSerializerProviderClass()
			{
				serializers = new Dictionary<Type, System.Xml.Serialization.XmlSerializer>();

				currentType = typeof(Version1.RemoteAgentState);
				// Serializers are stored by type so the loader can pick the one matching each
				// state type.
				System.Xml.Serialization.XmlSerializer currentLoader = new System.Xml.Serialization.XmlSerializer(currentType);
				serializers[currentType] = currentLoader;

				legacyType = typeof(Version0.RemoteAgentState);
				System.Xml.Serialization.XmlSerializer legacyLoader = new System.Xml.Serialization.XmlSerializer(legacyType);
				serializers[legacyType] = legacyLoader;
			}
		}
	}
}

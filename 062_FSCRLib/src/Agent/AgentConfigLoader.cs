using System;
using System.Collections.Generic;
using System.Linq;
using FSCRLib.ConfigVersion;
using System.Xml.Serialization;
using FSCRLib.Agent.Version0;

namespace FSCRLib.Agent
{
	public static class AgentConfigLoader
	{
		/// <summary>
		/// Lets ConfigHelper find a serializer for a type, or for the legacy or current format.
		/// </summary>
		class Provider : IDataSerializerProvider
		{
			public System.Xml.Serialization.XmlSerializer GetSerializerByType(Type type)
			{
				return _serializerDictionary[type];
			}

			public System.Xml.Serialization.XmlSerializer LegacySerializer
			{
				// LegacySerializer and CurrentSerializer look up two different static fields. Both
				// fields hold typeof(Version0.AgentConfig), so both return the same serializer.
				get { return _serializerDictionary[typeFSCRLib_Agent_Version1_AgentConfig]; }
			}

			public System.Xml.Serialization.XmlSerializer CurrentSerializer
			{
				get { return _serializerDictionary[typeFSCRLib_Agent_Version0_AgentConfig]; }
			}
		}

		/// <summary>
		/// the idea of the version selection:
		/// 1. we start from trying to load an object using the latest version of the serializer
		/// 2. if we failed to load, we try latest-1. if succeeded, we return success whule setting a flag that the config is converted.
		/// 3. again, if we failed, we try latest -2.
		/// 4. we continue as long as there are serializers in the list
		/// 5. we need also to statically keep pointers to the legacy types, so we could use them in code.
		/// </summary>
		private static Type typeFSCRLib_Agent_Version0_AgentConfig;
		private static Type typeFSCRLib_Agent_Version1_AgentConfig;

		/// <summary>
		/// map[type]=serializer
		/// </summary>
		private static Dictionary<Type, XmlSerializer> _serializerDictionary;
		private static Provider _provider;
			
		/// <summary>
		/// Both type fields are assigned the same type. The second dictionary write replaces the
		/// first, and the map ends up with one entry.
		/// </summary>
		static AgentConfigLoader()
		{
			_provider = new Provider();

			_serializerDictionary = new Dictionary<Type, XmlSerializer>();

			typeFSCRLib_Agent_Version0_AgentConfig = typeof (FSCRLib.Agent.Version0.AgentConfig);
			var serializerFSCRLib_Agent_Version0_AgentConfig = new XmlSerializer(typeFSCRLib_Agent_Version0_AgentConfig);
				_serializerDictionary[typeFSCRLib_Agent_Version0_AgentConfig] = serializerFSCRLib_Agent_Version0_AgentConfig;
			typeFSCRLib_Agent_Version1_AgentConfig = typeof (FSCRLib.Agent.Version0.AgentConfig);
			var serializerFSCRLib_Agent_Version1_AgentConfig = new XmlSerializer(typeFSCRLib_Agent_Version1_AgentConfig);
				_serializerDictionary[typeFSCRLib_Agent_Version1_AgentConfig] = serializerFSCRLib_Agent_Version1_AgentConfig;
		} //	AgentConfigLoader

		public static void SaveToFile(FSCRLib.Agent.Version0.AgentConfig ti, string path)
		{
			// The third argument selects the version-0 serializer format for saving.
			ConfigHelper.SaveToFile(ti, _provider, 0 /* legacy (version 0.0) serializer */, path);
		}

		/// <summary>
		/// If ConfigHelper reports that the file was loaded through an older serializer, the
		/// converted config is written back to the same path, so the next load reads it directly. A
		/// null result is never saved.
		/// </summary>
		public static FSCRLib.Agent.Version0.AgentConfig LoadFromFileAndUpdate(string path)
		{
			bool updated = false;
			var res = ConfigHelper.LoadFromFile<FSCRLib.Agent.Version0.AgentConfig>(path, ref updated, _provider);
			if (updated)
			{
				if (res != null)
					SaveToFile(res, path);
			}

			return res;
		}



	} // AgentConfigLoader 
}

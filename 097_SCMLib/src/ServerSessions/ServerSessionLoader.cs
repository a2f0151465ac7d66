/*
 * Loads and saves ServerSession objects through ConfigHelper, passing it a provider whose
 * XmlSerializers are built once in the static constructor. There are serializers for the current
 * ServerSession and for the Version3 and Version2 session types. The current type's serializer is
 * the one the provider reports as current.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using Resources=SCMLib.Properties.Resources;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions.Version4;
using SCMLib.ConfigVersion;
using TimeInterval = SCMLib.TaskInfo.Version3.TimeInterval;

namespace SCMLib.ServerSessions
{
    public class ServerSessionLoader
    {
		static Type lastType;
		static Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

		class CustomSerLoader : IDataSerializerProvider
		{
			#region IDataSerializerProvider Members

			/// <summary>
			/// Indexes the dictionary directly, so asking for a type with no registered serializer
			/// throws KeyNotFoundException.
			/// </summary>
			XmlSerializer IDataSerializerProvider.GetSerializerByType(Type type)
			{
				return serializers[type];
			}

			XmlSerializer IDataSerializerProvider.LegacySerializer { get { return null; } }
			XmlSerializer IDataSerializerProvider.CurrentSerializer { get { return serializers[lastType]; } }

			#endregion
		}
		static CustomSerLoader serLoader = new CustomSerLoader();
		
		/// <summary>
		/// Each serializer gets Node, BaseNode and ServerNode as extra known types; only the
		/// current ServerSession type also gets TimeInterval.
		/// </summary>
		static ServerSessionLoader()
		{
			lastType = typeof(ServerSession);
			XmlSerializer ser = new XmlSerializer(
				lastType, 
				new Type[] { typeof(Node), typeof(BaseNode), typeof(ServerNode), typeof(TimeInterval)});
			serializers[lastType] = ser;
			Type serType = typeof(Version3.ServerSession);
			ser = new XmlSerializer(
				serType, 
				new Type[] { typeof(Node), typeof(BaseNode), typeof(ServerNode)});
			serializers[serType] = ser;

			serType = typeof(Version2.ServerSession);
			ser = new XmlSerializer(
				serType, 
				new Type[] { typeof(Node), typeof(BaseNode), typeof(ServerNode)});
			serializers[serType] = ser;
		}

		public static ServerSession LoadFromFile(string path)
		{
			return ConfigHelper.LoadFromFile<ServerSession>(path, serLoader);
		}

		public static ServerSession LoadFromStream(Stream stream)
		{
			return ConfigHelper.LoadFromStream<ServerSession>(stream, serLoader);
		}

		/// <summary>
		/// If ConfigHelper reports that the file needs a version update and a session came back,
		/// the session is saved over the same path. Any exception from loading or saving is caught
		/// and added to errorList as a formatted message when a list is given. The method then
		/// returns whatever was loaded, or null.
		/// </summary>
		public static ServerSession LoadFromFileAndUpdate(string path, ICollection<string> errorList)
		{
            bool needUpdateVersion = false;
            ServerSession ss = null;
            try
            {
                ss = ConfigHelper.LoadFromFile<ServerSession>(path, out needUpdateVersion, serLoader, false);
                if (needUpdateVersion && ss != null)
                    ServerSessionLoader.SaveToFile(ss, path);
            }
            catch (Exception ex)
            {
                if (errorList != null)
                    errorList.Add(string.Format(Resources.UnableLoadSession, path, ex.Message));
            }
            return ss;
		}

		public static void SaveToFile(ServerSession ss, string path)
		{
			ConfigHelper.SaveToFile(ss, serLoader, 4, path);
		}
		public static void SaveToStream(ServerSession ss, Stream stream)
		{
			ConfigHelper.SaveToStream(ss, serLoader, 4, stream);
		}
    }
}

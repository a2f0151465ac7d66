/*
 * Gives a shared loader for server task state. ConfigLoader is built with version 0 and a nested
 * provider that fills its serializer map and sets its current and legacy types.
 */
using System;
using System.Collections.Generic;
using SCMLib.ConfigVersion;
using System.Xml.Serialization;
using SCMLib;

namespace SCMLib.ServerSessions.TaskState
{
	public class ServerTaskStateLoader : ConfigLoader<SCMLib.ServerSessions.TaskState.Version0.ServerTaskState>
	{
		/// <summary>
		/// Files are written as version 0, the only state type.
		/// </summary>
		public ServerTaskStateLoader()
			: base(0, new Provider())
		{
		}

		private sealed class Provider : ConfigSerializerProvider
		{
			public Provider()
			{
				serializers = new Dictionary<Type, XmlSerializer>();
				currentType = typeof(SCMLib.ServerSessions.TaskState.Version0.ServerTaskState);
				// Passing BaseTaskState as an extra type lets this serializer handle that type
				// wherever it occurs in the state.
				XmlSerializer ser = new XmlSerializer(currentType, new Type[] { typeof(BaseTaskState) });
				serializers[currentType] = ser;				

				legacyType = typeof(SCMLib.ServerSessions.TaskState.Version0.ServerTaskState);
				XmlSerializer olderSerializer = new XmlSerializer(legacyType);
				serializers[legacyType] = olderSerializer;
			}
		}
		static ServerTaskStateLoader instance;
		public static ServerTaskStateLoader Instance
		{
			get
			{
				// The loader is created on first access and reused after that.
				return instance ?? (instance = new ServerTaskStateLoader());
			}
		}
	}
}

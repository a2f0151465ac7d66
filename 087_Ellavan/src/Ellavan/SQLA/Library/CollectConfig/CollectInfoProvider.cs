/*
 * Keeps one XML-serialized CollectInfo per server in a file named by the subclass, under that
 * server's session directory for the task. Public Load and UpdateLastTime wrap the unguarded
 * UnsafeLoad and UnsafeSave in a named mutex specific to server and file. UpdateLastTime does its
 * read, change and write inside a single mutex hold, so two updaters cannot overwrite each other's
 * changes. Subclasses supply FileName and GetDefault, which is handed to FileHelper.Load as the
 * fallback factory.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.ServerSessions;
using Ellavan.SQLA.Library.ServerSessions.Version2;

namespace Ellavan.SQLA.Library.CollectConfig
{
	public abstract class CollectInfoProvider<T> : ICollectInfoProvider<T> where T : CollectInfo
	{
		protected readonly TaskInfo TaskInfo;
		protected readonly XmlSerializer Serializer;

		protected abstract string FileName { get; }

		protected abstract T GetDefault(IServer serverName);

		protected CollectInfoProvider(TaskInfo taskInfo)
		{
			// A null task fails here instead of later, when GetPath reads its save path and guid.
			if (taskInfo == null)
				throw new ArgumentNullException("taskInfo");

			TaskInfo = taskInfo;
			Serializer = new XmlSerializer(typeof(T));
		}

		protected void ExecuteWithMutex(IServer server, Action action)
		{
			string serverNameWithoutSlashes = SqlSnapshotFunction.ServerNameToFolderName(server.Id);
			// The name joins the folder-safe server name and FileName: with folder name SRV1_A and
			// file GCounters.xml it is ExecuteWithMutexForSRV1_AInGCounters.xml. Different files
			// for the same server therefore lock separately.
			var mutexName = "ExecuteWithMutexFor" + serverNameWithoutSlashes + "In" + FileName;
			SyncHelper.ExecuteWithMutex(action, mutexName);
		}

		/// <summary>
		/// Not guarded by the mutex; call only inside ExecuteWithMutex.
		/// </summary>
		protected T UnsafeLoad(IServer server)
		{
			return FileHelper.Load<T>(
				GetPath(server),
				Serializer,
				() => GetDefault(server));
		}

		protected void UnsafeSave(IServer server, T collectInfo)
		{
			FileHelper.Save(GetPath(server), Serializer, collectInfo);
		}

		protected IServer GetServer(string serverName)
		{
			return new Server(serverName);
		}

		public T Load(IServer server)
		{
			T collectInfo = default(T);
			ExecuteWithMutex(server, () => { collectInfo = UnsafeLoad(server); });
			return collectInfo;
		}

		public T Load(string serverName)
		{
			IServer server = GetServer(serverName);
			return Load(server);
		}

		public void UpdateLastTime(IServer server, DateTime lastTime)
		{
			ExecuteWithMutex(server, () =>
			{
				T collectInfo = UnsafeLoad(server);
				collectInfo.LastTime = lastTime;
				UnsafeSave(server, collectInfo);
			});
		}

		public void UpdateLastTime(string serverName, DateTime lastTime)
		{
			IServer server = GetServer(serverName);
			ExecuteWithMutex(server, () =>
			{
				T collectInfo = UnsafeLoad(server);
				collectInfo.LastTime = lastTime;
				UnsafeSave(server, collectInfo);
			});
			
		}

		private string GetPath(IServer server)
		{
			return Path.Combine(
				ServerSessionFunctions.GetAndCreateServerSessionDir(
					TaskInfo.LocalSavePath,
					TaskInfo.ManagedObjectGuid,
					server),
				FileName);
		}
	}
}

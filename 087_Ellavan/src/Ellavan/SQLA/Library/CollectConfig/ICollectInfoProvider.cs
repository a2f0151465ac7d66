/*
 * Loads a server's collection settings as T and records its last collection time, by server object
 * or by name.
 */
using System;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.Library.CollectConfig {
	public interface ICollectInfoProvider<T> where T : CollectInfo {
		T Load(IServer server);
		T Load(string server);
		void UpdateLastTime(IServer server, DateTime lastTime);
		void UpdateLastTime(string server, DateTime lastTime);
	}
}

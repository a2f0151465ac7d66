using System;

namespace SCMLib.StateInTime.Library.EllavanLogging
{
	/// <summary>
	/// Adapts the scope-based ISmartHealthLogger calls onto IHealthLogger, which only distinguishes
	/// container-level from common messages.
	/// </summary>
	public class SmartHealthLoggerToHealthLoggerAdapter : ISmartHealthLogger
	{
		private readonly IHealthLogger _healthLogger;

		public SmartHealthLoggerToHealthLoggerAdapter(IHealthLogger target)
		{
			if (target == null) throw new ArgumentNullException("target");

			_healthLogger = target;
		}

		/// <summary>
		/// Logs the error.
		/// </summary>
		/// <param name="error">The error.</param>
		/// <param name="scopeInfo">Object that provides information about the scope.</param>
		public void LogError(string error, IScopeInfo scopeInfo)
		{
			// Only container scopes carry a ContainerId; any other scope type, including null,
			// falls through to the common log.
			var containerInfo = scopeInfo as IContainerScopeInfo;
			if (containerInfo != null)
			{
				LogContainerError(error, containerInfo);
				return;
			}

			LogCommonError(error);
		}

		/// <summary>
		/// Logs the warning.
		/// </summary>
		/// <param name="warning">The warning.</param>
		/// <param name="scopeInfo">Object that provides information about the scope.</param>
		public void LogWarning(string warning, IScopeInfo scopeInfo)
		{
			// Same routing as LogError: a container scope goes to the container log, anything else
			// to the common log.
			var containerInfo = scopeInfo as IContainerScopeInfo;
			if (containerInfo != null)
			{
				LogContainerWarning(warning, containerInfo);
				return;
			}

			LogCommonWarning(warning);
		}

		/// <summary>
		/// Resets any status information stored by the logger.
		/// </summary>
		/// <param name="scopeInfo">Object that provides information about the scope.</param>
		public void ResetStatus(IScopeInfo scopeInfo)
		{
			// intentionally left empty
		}

		private void LogContainerError(string error, IContainerScopeInfo containerInfo) { _healthLogger.LogContainerError(error, containerInfo.ContainerId); }
		private void LogContainerWarning(string warning, IContainerScopeInfo containerInfo) { _healthLogger.LogContainerWarning(warning, containerInfo.ContainerId); }
		private void LogCommonError(string error) { _healthLogger.LogCommonError(error); }
		private void LogCommonWarning(string warning) { _healthLogger.LogCommonWarning(warning); }
	}
}

/*
 * Keeps the inherited Configuration current. Start loads it once synchronously, then starts a
 * FileTracker whose Check event reloads it. An exception from the first load in Start propagates,
 * and the tracker is then not started. Reload failures are logged and leave the previous
 * configuration in place.
 */
using UAVR.Common;
using Ellavan.UAVR.Common.EventLog;
using UAVR.Helpers;
using Ellavan.UAVR.ServerLib.Properties;
using System;

namespace Ellavan.UAVR.ServerLib.Configuration.Tracker
{
	public class ConfigurationTracker<T> : Ellavan.UAVR.Common.ConfigurationHolder<T> where T : class, Ellavan.UAVR.Common.IHashProvider
	{
		private readonly FileTracker _fileTracker;

		private readonly ILogger _logger;
		private readonly ILogWriter _logWriter;
		private readonly IConfigurationProvider<T> _configLoader;

		public ConfigurationTracker(ILogger logger, ILogWriter logWriter, IConfigurationProvider<T> configLoader, TimeSpan forceRecheckInterval) : base(logger)
		{
			_logger = logger;
			_logWriter = logWriter;
			_configLoader = configLoader;
			_fileTracker = new FileTracker(logger, forceRecheckInterval);
			// The handler is attached in the constructor, so it is already in place before Start
			// begins tracking.
			_fileTracker.Check += TryReadConfiguration;
		}

		public void Start()
		{
			base.Configuration = _configLoader.GetActualConfiguration();
			_fileTracker.Start();
		}

		public void Stop()
		{
			_fileTracker.Stop();
		}

		public void TryReadConfiguration()
		{
			try
			{
				// If loading throws, this assignment is skipped and the last good configuration
				// stays active.
				Configuration = _configLoader.GetActualConfiguration();
			}
			catch (Exception ex)
			{
				_logger.Error("Configuration load has failed due to error", ex);
				_logWriter.AppendRecord(Common.EventLog.EventsHelper.GetCommonWarningWithoutMoEvent(Resources.ConfigurationTracker_TryReadConfiguration_Cannot_update_the_Ellavan_Auditor_configuration));
			}
		}
	}
}

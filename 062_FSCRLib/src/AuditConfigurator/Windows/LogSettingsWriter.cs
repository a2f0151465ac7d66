/*
 * Reacts to event log settings that failed a check. For a wrong retention, size or enabled state
 * it has the configurator apply the setting, then adds a localized warning only when that log is
 * one of the required logs. When a check itself throws, it appends a Warning-severity Error tagged
 * with this writer's name and traces the exception. Results go into warning and error lists
 * supplied by the caller, so the caller reads them after the callbacks run.
 */
using System;
using System.Collections.Generic;
using FSCRLib.ServerSessions;
using FSCRLib.Properties;

namespace FSCRLib.AuditConfigurator.Windows
{
	internal class LogSettingsWriter : IEventlogSettingsHandler
	{
		private EventLogSettingsConfigurator errCfg;
		private string _name;
		/// <summary>
		/// Both lists belong to the caller; this class only appends to them.
		/// </summary>
		private IList<Error> errorList;
		private IList<string> warnings;
		private ICollection<LogInfo> logInfos;

		#region .ctor

		public LogSettingsWriter( EventLogSettingsConfigurator _errCfg, string name, ICollection<LogInfo> _logs, IList<string> _warnings, IList<Error> err_list )
		{
			errCfg = _errCfg;
			_name = name;
			logInfos = _logs;
			warnings = _warnings;
			errorList = err_list;
		}

		#endregion

		public void OnInvalidRetention( LogInfo component, uint retentionValueInDays, bool shouldOverwrite )
		{
			// The setting is applied for every log, but the warning is raised only for required
			// ones.
			errCfg.SetEventLogRetentionOk( component );
			if ( isRequired( component ) )
				warnings.Add( string.Format( Resources.EventLogRetentionPolicy, component.LogName ) );
		}

		public void OnInvalidSize( LogInfo component, ulong eventLogSize )
		{
			errCfg.SetEventLogSizeOk( component, component.Size );
			if ( isRequired( component ) )
				warnings.Add( string.Format( Resources.EventLogSizePolicy, component.LogName ) );			
		}

		public void OnInvalidState( LogInfo log )
		{
			errCfg.SetEventLogStateOk( log );
			if ( isRequired( log ) )
				warnings.Add( Funcs.CurrentCultureFormatter( Resources.EventLogNotEnabled, log.LogName ) );
		}

		/// <summary>
		/// A failed check is recorded as a warning-level Error rather than rethrown, so later logs
		/// are still processed.
		/// </summary>
		public void OnCheckSizeError( LogInfo component, Exception ex )
		{
			string logFormat = Resources.EventLogSizePolicyConfigurationFailed;

			errorList.Add( new Error( SeverityLevel.Warning, _name, string.Format( logFormat, component.LogName, ex.Message ) ) );

			Tracer.TraceFormatInfo( logFormat, component.LogName, ex );
		}

		public void OnCheckRetentionError( LogInfo component, Exception ex )
		{
			string logFormat = Resources.EventLogRetentionPolicyConfigurationFailed;

			errorList.Add( new Error( SeverityLevel.Warning, _name, string.Format( logFormat, component.LogName, ex.Message ) ) );

			Tracer.TraceFormatInfo( logFormat, component.LogName, ex );
		}

		public void OnCheckStateError( LogInfo component, Exception ex )
		{
			string logFormat = Resources.EventLogStateConfigurationFailed;

			errorList.Add( new Error( SeverityLevel.Warning, _name, string.Format( logFormat, component.LogName, ex.Message ) ) );

			Tracer.TraceFormatInfo( logFormat, component.LogName, ex );
		}




		/// <summary>
		/// Linear scan: a match needs the same name ignoring case and an equal LogType, so
		/// "Security" matches "SECURITY" only if the types agree; an empty collection always gives
		/// false.
		/// </summary>
		private bool isRequired(LogInfo otherLog)
		{
			foreach(LogInfo log in logInfos)
			{
				if(StringComparer.OrdinalIgnoreCase.Equals(otherLog.LogName, log.LogName))
				{
					if(otherLog.LogType == log.LogType)
					{
						return true;
					}
				}

			}
			return false;
		}

	}
}

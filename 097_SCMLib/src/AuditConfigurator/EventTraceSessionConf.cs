/*
 * Inspects, and when needed rewrites, the data collector sets that carry the WSA event trace
 * session, on the local machine or on a named server, through PlaHelper. CheckSettings looks only
 * at the running WSA set. ConfigureSettings also looks at the autologger set and overwrites either
 * set with the resource template when it is missing or fails validation. Both paths use
 * CheckTraceDataCollectorConfig, which passes a trace collector only when its logging mode, its
 * clock type and the provider with the MswinKernelPnpPublisher ID all meet fixed values.
 */
using System;
using System.Collections.Generic;
using SCMLib.EventLogManagement.EventTracing.PLA;
using SCMLib.EventLogManagement.EventTracing.PLA.Interop;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.AuditConfigurator
{
    internal class EventTraceSessionConf
    {
        #region Internal Fields

        /// <summary>
        /// Provider ID that CheckTraceDataCollectorConfig searches for in a collector's provider
        /// list; the trace messages call this provider the WSA provider.
        /// </summary>
        internal readonly Guid MswinKernelPnpPublisher = new Guid("0c478c5b-0351-41b1-8c58-4a6737da32e3");

        #endregion Internal Fields

        #region Private Fields

        private readonly Boolean isLocalMachine;
        private readonly PlaHelper plaHelper;
        private readonly String serverName;

        #endregion Private Fields

        #region Public Constructors

        public EventTraceSessionConf(String server, Boolean isLocalMachine)
        {
            serverName = server;
            this.isLocalMachine = isLocalMachine;
            // PlaHelper gets a null server name for the local machine and the given server name
            // otherwise.
            plaHelper = new PlaHelper(isLocalMachine ? null : server);
        }

        #endregion Public Constructors

        #region Private Properties

        /// <summary>
        /// Template text passed to every OverwriteWsaSession call; it is read from resources on
        /// each access.
        /// </summary>
        private String EventTraceSessionTemplate
        {
            get
            {
                return Properties.Resources.EventTraceSessionTemplate;
            }
        }

        #endregion Private Properties

        /// <summary>
        /// Returns false when no running WSA set is found, adding nothing to wrongSettingsList.
        /// Throws InvalidOperationException when the running set holds no WSA trace collector.
        /// Otherwise it returns the result of CheckTraceDataCollectorConfig for that collector.
        /// </summary>
        internal Boolean CheckSettings(IList<String> wrongSettingsList, IErrorListener errorList)
        {
            Tracer.TraceFormatInfo(Tracer.Level.Level100, "CheckSettings: isLocalMachine = {0}", isLocalMachine);
            DataCollectorSetConfig runningWsaDataCollectorSetConfig = PlaHelper.FindWsaRunningSession(plaHelper.EnumerateDataCollectorSets());
            Tracer.TraceFormatInfo(Tracer.Level.Level100, "runningWsaDataCollectorSetConfig=" + (runningWsaDataCollectorSetConfig != null ? runningWsaDataCollectorSetConfig.RawXml : null));
            if (runningWsaDataCollectorSetConfig == null)
            {
                Tracer.TraceFormatInfo("EVENT TRACE session {0} is not running!", serverName);
                return false;
            }
            TraceDataCollectorConfig traceDataCollectorConfigWsa = PlaHelper.FindWsaSession(runningWsaDataCollectorSetConfig.TraceDataCollectorCollection);
            Tracer.TraceFormatInfo(Tracer.Level.Level100, "traceDataCollectorConfigWsa=" + (traceDataCollectorConfigWsa != null ? traceDataCollectorConfigWsa.RawXml : null));

            if (traceDataCollectorConfigWsa == null)
                throw new InvalidOperationException();

            return CheckTraceDataCollectorConfig(traceDataCollectorConfigWsa, wrongSettingsList, errorList);
        }

        internal void ConfigureSettings(IErrorListener errorList, Boolean showWarings)
        {
            Boolean policyWasReset = false;
            Tracer.TraceFormatInfo(Tracer.Level.Level100, "ConfigureSettings: isLocalMachine = {0}", isLocalMachine);
            List<String> wrongSettingsList = new List<String>();

            // The sets are enumerated once, and this snapshot serves both the running and the
            // autologger lookups. So the autologger check below sees the state from before any
            // overwrite made in the first block.
            ICollection<DataCollectorSetConfig> dataCollectorSetCollection = plaHelper.EnumerateDataCollectorSets();

            DataCollectorSetConfig runningWsaDataCollectorSetConfig = PlaHelper.FindWsaRunningSession(dataCollectorSetCollection);
            Tracer.TraceFormatInfo(Tracer.Level.Level100, "runningWsaDataCollectorSetConfig=" + (runningWsaDataCollectorSetConfig != null ? runningWsaDataCollectorSetConfig.RawXml : null));
            if (runningWsaDataCollectorSetConfig != null)
            {
                TraceDataCollectorConfig traceDataCollectorConfigWsa = PlaHelper.FindWsaSession(runningWsaDataCollectorSetConfig.TraceDataCollectorCollection);
                Tracer.TraceFormatInfo(Tracer.Level.Level100, "traceDataCollectorConfigWsa=" + (traceDataCollectorConfigWsa != null ? traceDataCollectorConfigWsa.RawXml : null));
                // The running set is rewritten only when its WSA collector fails validation. Its
                // arguments differ from the autologger rewrite below, which passes true first and
                // false last.
                if (!CheckTraceDataCollectorConfig(traceDataCollectorConfigWsa, wrongSettingsList, errorList))
                {
                    plaHelper.OverwriteWsaSession(false, EventTraceSessionTemplate, true);
                    Tracer.TraceFormatInfo(Tracer.Level.Level100, "WSA session is not running - overwriting policy");
                    policyWasReset = true;
                }
            }
            else
            {
                plaHelper.OverwriteWsaSession(false, EventTraceSessionTemplate, true);
                Tracer.TraceFormatInfo(Tracer.Level.Level100, "WSA session is not running - overwriting policy");
                policyWasReset = true;
            }

            // The autologger set is handled whatever happened above, so one call can overwrite
            // both sets.
            DataCollectorSetConfig WsaAutologgerSessionConfig = PlaHelper.FindWsaAutologgerSession(dataCollectorSetCollection);
            Tracer.TraceFormatInfo(Tracer.Level.Level100, "WsaAutologgerSessionConfig=" + (WsaAutologgerSessionConfig != null ? WsaAutologgerSessionConfig.RawXml : null));
            if (WsaAutologgerSessionConfig != null)
            {
                TraceDataCollectorConfig traceDataCollectorConfigWsa2 = PlaHelper.FindWsaSession(WsaAutologgerSessionConfig.TraceDataCollectorCollection);
                Tracer.TraceFormatInfo(Tracer.Level.Level100, "traceDataCollectorConfigWsa2=" + (traceDataCollectorConfigWsa2 != null ? traceDataCollectorConfigWsa2.RawXml : null));
                if (!CheckTraceDataCollectorConfig(traceDataCollectorConfigWsa2, wrongSettingsList, errorList))
                {
                    plaHelper.OverwriteWsaSession(true, EventTraceSessionTemplate, false);
                    Tracer.TraceFormatInfo(Tracer.Level.Level100, "Autologger session is broken. Overwriting policy.");
                    policyWasReset = true;
                }
            }
            else
            {
                plaHelper.OverwriteWsaSession(true, EventTraceSessionTemplate, false);
                Tracer.TraceFormatInfo(Tracer.Level.Level100, "Autologger session is missing. Overwriting policy.");
                policyWasReset = true;
            }
            // Resets are reported as a single Error only when showWarings is set. When it is
            // false, a reset leaves only trace output.
            if (policyWasReset && showWarings)
                errorList.Add(new Error(SeverityLevel.Error, serverName, Funcs.CurrentCultureFormatter(Properties.Resources.PolicyWasReset, Properties.Resources.ErrorNoValidEtsFound)));
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure traces its reason and returns false.
        /// To pass, a collector needs LogAppend on, LogCircular off, the system clock type, a
        /// provider with the MswinKernelPnpPublisher ID, an accepted level, both keyword masks
        /// accepted and filtering off.
        /// </summary>
        private Boolean CheckTraceDataCollectorConfig(TraceDataCollectorConfig traceDataCollectorConfig, IList<String> wrongSettingsList, IErrorListener errorList)
        {
            if (!traceDataCollectorConfig.LogAppend || traceDataCollectorConfig.LogCircular)
            {
                Tracer.TraceFormatInfo("EVENT TRACE session {0}: wrong LogAppend or LogCircular settings", serverName);
                return false;
            }
            if (traceDataCollectorConfig.ClockType != ClockType.plaSystem)
            {
                Tracer.TraceFormatInfo("EVENT TRACE session {0}: wrong ClockType", serverName);
                return false;
            }
            TraceDataProviderConfig WsaProviderConfig = null;
            // The whole list is scanned, so if the ID appears more than once, the last matching
            // provider is the one checked.
            foreach (TraceDataProviderConfig traceProvider in traceDataCollectorConfig.ProviderCollection)
                if (traceProvider.ProviderId == MswinKernelPnpPublisher) WsaProviderConfig = traceProvider;
            if (WsaProviderConfig == null)
            {
                Tracer.TraceFormatInfo("EVENT TRACE session {0}: WSA Provider is missing", serverName);
                return false;
            }
            if (!CheckLevel(WsaProviderConfig.Level))
            {
                Tracer.TraceFormatInfo("EVENT TRACE session {0}: WSA provider hasn`t all WSA protocols included", serverName);
                return false;
            }
            // KeywordsAny and KeywordsAll are judged by the same CheckKeyword rule, each with its
            // own trace message.
            if (!CheckKeyword(WsaProviderConfig.KeywordsAny))
            {
                Tracer.TraceFormatInfo("EVENT TRACE session {0}: Disk(CHANGEJOURNAL) file monitoring settings error", serverName);
                return false;
            }
            if (!CheckKeyword(WsaProviderConfig.KeywordsAll))
            {
                Tracer.TraceFormatInfo("EVENT TRACE session {0}: WSA provider messed up", serverName);
                return false;
            }
            if (WsaProviderConfig.FilterEnabled)
            {
                Tracer.TraceFormatInfo("EVENT TRACE session {0}: WSA provider filtering settings error", serverName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Zero is accepted; otherwise bit 0x8000 must be set. For example, 0x8001 passes and
        /// 0x0001 fails.
        /// </summary>
        private Boolean CheckKeyword(ulong keyword)
        {
            return keyword == 0 ? true : (keyword & 0x8000) != 0;
        }

        /// <summary>
        /// Only 0 and 0xFF pass; any level in between, such as 4, fails.
        /// </summary>
        private Boolean CheckLevel(Byte level)
        {
            return level == 0 ? true : level == 0xFF;
        }
    }
}

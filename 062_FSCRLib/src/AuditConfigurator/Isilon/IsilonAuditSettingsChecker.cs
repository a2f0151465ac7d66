/*
 * Compares an Isilon access zone's audit configuration with the selected report options and
 * returns the problems as Error and Warning entries. CheckSettings builds two event masks from the
 * options and the API version, then passes them with a ChangesCollector to
 * IsilonSettingsConfigurator.CheckSettings. The collector's callbacks sort each difference into an
 * incompatible list or an unnecessary list. Each list becomes one message: incompatible settings
 * as an Error, unnecessary ones as a Warning. An API version below the minimum adds an Error, but
 * the check still runs.
 */
using System;
using System.Collections.Generic;
using System.Security;

using FSCRLib.AuditConfigurator.Windows;
using FSCRLib.Isilon.PlatformApi;
using FSCRLib.ServerSessions;

namespace FSCRLib.AuditConfigurator.Isilon
{
    class IsilonAuditSettingsChecker
    {
        FSCRLib.TaskInfo.ReportOptions _reportOptions;

        internal const string SyslogForwardingEnabled = "Syslog Forwarding Enabled";
        internal const string SyslogAuditEvents = "Syslog Audit Events";
        internal const string ProtocolAuditingEnabled = "Protocol Auditing Enabled";
        internal const string AuditSuccessEvents = "Audit Success";
        internal const string AuditFailureEvents = "Audit Failure";

        /// <summary>
        /// API versions at or above this threshold use the create and open choices made in
        /// GetAllowedEvents. It defaults to the configurator's value and can be replaced through
        /// GranularAuditMinVersion.
        /// </summary>
        private System.Version _granularAuditMinVersion = IsilonSettingsConfigurator.DefaultGranularAuditMinVersion;

        public IsilonAuditSettingsChecker(FSCRLib.TaskInfo.ReportOptions reportOptions)
        {
            _reportOptions = reportOptions;
        }

        internal System.Version GranularAuditMinVersion
        {
            get
            {
                return _granularAuditMinVersion;
            }
            set
            {
                _granularAuditMinVersion = value;
            }
        }

        public ICollection<Error> CheckSettings(IsiConnectionParameters isiConnectionParameters, string server, string zone, System.Version apiVersion)
        {
            IsilonSettingsConfigurator isiConfigurator = new IsilonSettingsConfigurator(isiConnectionParameters, server, zone);

            IList<Error> errors = new List<Error>();
            IList<string> incompatibleSettings = new List<string>();
            IList<string> unnecessarySettings = new List<string>();

            if (apiVersion < IsilonSettingsConfigurator.MinimalSupportedVersion)
                errors.Add(new Error(SeverityLevel.Error, server,
                    Funcs.CurrentCultureFormatter(FSCRLib.Properties.Resources.IsilonVersionTooLow, apiVersion, 
                    IsilonSettingsConfigurator.MinimalSupportedVersion)));

            // Elements 0 and 1 are passed by position as the two expected masks, so their order
            // must match what GetAllowedEvents returns.
            ZoneAuditEvent[] allowedEvents = GetAllowedEvents(_reportOptions, apiVersion);

            isiConfigurator.CheckSettings(
                new ChangesCollector
                (
                    server, incompatibleSettings, unnecessarySettings,
                    errors
                ), allowedEvents[0], allowedEvents[1], apiVersion
            );

            if (incompatibleSettings.Count > 0)
            {
                string strErrorFormat = Funcs.CurrentCultureFormatter(FSCRLib.Properties.Resources.NetAppIncompatibleConfig,
                    AuditSettingsChecker.GenerateProblemStringDefault(incompatibleSettings));
                errors.Add(new Error(SeverityLevel.Error, server, strErrorFormat));
            }

            if (unnecessarySettings.Count > 0)
            {
                string strErrorFormat = Funcs.CurrentCultureFormatter(FSCRLib.Properties.Resources.UnnecessaryAuditWarning_Isilon, 
                    AuditSettingsChecker.GenerateProblemStringDefault(unnecessarySettings));
                errors.Add(new Error(SeverityLevel.Warning, server, strErrorFormat));
            }
            
            return errors;
        }

        private ZoneAuditEvent[] GetAllowedEvents(FSCRLib.TaskInfo.ReportOptions reportOptions, Version apiVersion)
        {
            ZoneAuditEvent readEvents = (ZoneAuditEvent)0;
            ZoneAuditEvent changeEvents = (ZoneAuditEvent)0;

            // Each flag adds bits, and the API version decides between create and open. Example:
            // with May_change_or_read and a version below GranularAuditMinVersion, the second mask
            // is create|read; at or above it, open|read.
            if ((_reportOptions & FSCRLib.TaskInfo.ReportOptions.Access_attempt) > 0)
                readEvents |= ZoneAuditEvent.read;
            // Adds the delete, rename, set-security and write events to the first mask, and create
            // as well from the granular version on.
            if ((_reportOptions & FSCRLib.TaskInfo.ReportOptions.May_change) > 0)
            {
                if (apiVersion >= GranularAuditMinVersion)
                    readEvents |= ZoneAuditEvent.create;
                readEvents |= ZoneAuditEvent.delete_directory | ZoneAuditEvent.delete_file | 
                    ZoneAuditEvent.rename_directory | ZoneAuditEvent.rename_file |
                    ZoneAuditEvent.set_security_directory | ZoneAuditEvent.set_security_file | ZoneAuditEvent.write;
            }

            if ((_reportOptions & FSCRLib.TaskInfo.ReportOptions.May_change_or_read) > 0)
            {
                if (apiVersion >= GranularAuditMinVersion)
                    changeEvents |= ZoneAuditEvent.open;
                else
                    changeEvents |= ZoneAuditEvent.create;

                changeEvents |= ZoneAuditEvent.read;
            }

            // Adds the same change events to the second mask, with create always and open from the
            // granular version on.
            if ((_reportOptions & FSCRLib.TaskInfo.ReportOptions.Non_ownership) > 0)
            {
                changeEvents |= ZoneAuditEvent.create;
                if (apiVersion >= GranularAuditMinVersion)
                    changeEvents |= ZoneAuditEvent.open;
                changeEvents |= ZoneAuditEvent.delete_directory | ZoneAuditEvent.delete_file |
                    ZoneAuditEvent.rename_directory | ZoneAuditEvent.rename_file |
                    ZoneAuditEvent.set_security_directory | ZoneAuditEvent.set_security_file | ZoneAuditEvent.write;
            }

            // Element 0 is the first mask and element 1 the second; a mask stays 0 when no
            // matching option is set.
            return new ZoneAuditEvent[] { readEvents, changeEvents };
        }

        /// <summary>
        /// Writes differences as text into lists owned by CheckSettings; the errors list is handed
        /// to the base class.
        /// </summary>
        class ChangesCollector : IsilonSettingsHandler
        {
            protected IList<string> _incompatibleSettings;
            protected IList<string> _unnecessarySettings;

            public ChangesCollector(string zone, IList<string> incompatibleSettings, IList<string> unnecessarySettings, IList<Error> errors)
                : base(zone, errors)
            {
                _incompatibleSettings = incompatibleSettings;
                _unnecessarySettings = unnecessarySettings;
            }

            public override void OnProtocolAuditEnabled(bool enabled)
            {
                // Records the option with the negated value of the flag passed in.
                _incompatibleSettings.Add(GenerateOptionStateText(ProtocolAuditingEnabled, !enabled));
            }

            public override void OnAuditSuccessEvents(ZoneAuditEvent actual, ZoneAuditEvent expected)
            {
                OneEventSetChangeHandler(AuditSuccessEvents, actual, expected);
            }

            public override void OnAuditFailureEvents(ZoneAuditEvent actual, ZoneAuditEvent expected)
            {
                OneEventSetChangeHandler(AuditFailureEvents, actual, expected);
            }

            protected void OneEventSetChangeHandler(string settings, ZoneAuditEvent actual, ZoneAuditEvent expected)
            {
                // Example: actual read|write against expected read|create gives excessed write,
                // recorded as incompatible, and lacked create, recorded as unnecessary. Equal
                // masks add nothing.
                ZoneAuditEvent excessed = (ZoneAuditEvent)((uint)actual & ~(uint)expected);
                ZoneAuditEvent lacked = (ZoneAuditEvent)((uint)expected & ~(uint)actual);

                if (excessed != 0)
                    _incompatibleSettings.Add(GenerateOptionStateText(settings, excessed.ToString()));
                if (lacked != 0)
                    _unnecessarySettings.Add(GenerateOptionStateText(settings, lacked.ToString()));
            }

            public override void OnSyslogForwardingEnabled(bool enabled)
            {
                _incompatibleSettings.Add(GenerateOptionStateText(SyslogForwardingEnabled, !enabled));
            }

            public override void OnSyslogForwardedEvents(ZoneAuditEvent actual, ZoneAuditEvent expected)
            {
                ZoneAuditEvent excessed = ((ZoneAuditEvent)((uint)actual & ~(uint)expected));
                // Names only the bits that are present but not expected; unlike
                // OneEventSetChangeHandler, it adds an entry on every call.
                _incompatibleSettings.Add(GenerateOptionStateText(SyslogAuditEvents, excessed.ToString()));
            }
        }
    }
}

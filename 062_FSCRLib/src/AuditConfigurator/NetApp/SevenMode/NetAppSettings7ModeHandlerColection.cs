/*
 * Fans each handler call out to a list of INetAppSettings7ModeHandler instances, so a single check
 * run can drive several handlers at once. Every method forwards its arguments unchanged to each
 * handler in the list's order. Nothing is caught, so an exception from one handler skips the
 * handlers after it.
 */
using System;
using System.Collections.Generic;
using FSCRLib.ServerSessions;
using FSCRLib.IntegrityCheckerReporter.Pdf.Builder;
using FSCRLib.ParameterizationUtilities;
using FSCRLib.NetAppFunctions.Helper.NonSdk;

namespace FSCRLib.AuditConfigurator.NetApp.SevenMode
{
    /// <summary>
    /// Combines NetAppSettings7ModeHandler handlers into single collection
    /// </summary>
    internal class NetAppSettings7ModeHandlerColection : INetAppSettings7ModeHandler
    {
        /// <summary>
        /// Fixed at construction; the class offers no way to change the set of handlers later.
        /// </summary>
        private ICollection<INetAppSettings7ModeHandler> settingHandlers;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settingHandlers">Collection of handlers to add into collection</param>
        public NetAppSettings7ModeHandlerColection(ICollection<INetAppSettings7ModeHandler> settingHandlers)
        {
            // Copies the given collection, so adding or removing handlers in the caller's
            // collection afterwards has no effect here. A null argument makes the List constructor
            // throw.
            this.settingHandlers = new List<INetAppSettings7ModeHandler>(settingHandlers);
        }

        #region INetAppSettingHandler members

        /// <summary>
        /// With an empty collection, every method here does nothing.
        /// </summary>
        public void OnCifsAudit(bool enabled)
        {
            foreach (INetAppSettings7ModeHandler handler in settingHandlers)
            {
                handler.OnCifsAudit(enabled);
            }
        }

        public void OnCifsAuditFileAccess(bool enabled)
        {
            foreach (INetAppSettings7ModeHandler handler in settingHandlers)
            {
                handler.OnCifsAuditFileAccess(enabled);
            }
        }

        /// <summary>
        /// Argument order is kept as received, so each handler sees the target value first, just as
        /// the configurator sends it.
        /// </summary>
        public void OnLogSize(long newValue, long oldValue)
        {
            foreach (INetAppSettings7ModeHandler handler in settingHandlers)
            {
                handler.OnLogSize(newValue, oldValue);
            }
        }

        public void OnLogThreshold(AutosaveThreshold newThreshold, AutosaveThreshold oldThreshold)
        {
            foreach (INetAppSettings7ModeHandler handler in settingHandlers)
            {
                handler.OnLogThreshold(newThreshold, oldThreshold);
            }
        }

        public void OnLogAutosaveOnSize(bool enabled)
        {
            foreach (INetAppSettings7ModeHandler handler in settingHandlers)
            {
                handler.OnLogAutosaveOnSize(enabled);
            }
        }

        public void OnLogAutosaveOnTime(bool enabled)
        {
            foreach (INetAppSettings7ModeHandler handler in settingHandlers)
            {
                handler.OnLogAutosaveOnTime(enabled);
            }
        }

        public void OnCifsAuditLiveView(bool enabled)
        {
            foreach (INetAppSettings7ModeHandler handler in settingHandlers)
            {
                handler.OnCifsAuditLiveView(enabled);
            }
        }

        public void OnLogAutosaveFileLimit(int newValue, int oldValue)
        {
            foreach (INetAppSettings7ModeHandler handler in settingHandlers)
            {
                handler.OnLogAutosaveFileLimit(newValue, oldValue);
            }
        }

        /// <summary>
        /// Errors are broadcast too, so each handler receives the same message and exception.
        /// </summary>
        public void OnError(string message, Exception exception)
        {
            foreach (INetAppSettings7ModeHandler handler in settingHandlers)
            {
                handler.OnError(message, exception);
            }
        }

        #endregion
    }
}

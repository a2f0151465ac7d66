/*
 * Base for NetApp settings handlers, holding the server name and the caller's error list. It
 * provides shared error reporting and helpers that format "option is set to value" text.
 */
using System;
using System.Collections.Generic;

using FSCRLib.ServerSessions;

namespace FSCRLib.AuditConfigurator.NetApp.Common
{
    abstract class NetAppSettingsHandler
    {
        protected IList<FSCRLib.ServerSessions.Error> errList;
        protected string serverName;

        public NetAppSettingsHandler(string serverName, IList<FSCRLib.ServerSessions.Error> errList)
        {
            this.serverName = serverName;
            this.errList = errList;
        }

        public void OnError(string optionName, Exception ex)
        {
            string errorFormatter = Properties.Resources.CheckFailedDueToTheFollowingError;

            // Failures become Warning-severity entries, and the exception text is traced with the
            // option name.
            this.errList.Add(new Error(SeverityLevel.Warning, this.serverName, string.Format(errorFormatter, optionName, ex.Message)));
            Tracer.TraceFormatInfo(errorFormatter, optionName, ex);
        }

        protected string GenerateOptionStateText(string optionName, string state)
        {
            return string.Format("'{0}' option is set to '{1}'", optionName, state);
        }

        /// <summary>
        /// Produces the same text shape as the string overload, with the flag converted by
        /// NaOptionManager.ConvertBoolean.
        /// </summary>
        protected string GenerateOptionStateText(string optionName, bool state)
        {
            return string.Format("'{0}' option is set to '{1}'", optionName, FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.NaOptionManager.ConvertBoolean(state));
        }
    }
}

/*
 * Checks and repairs one server's event trace session setup, and every Error it returns is tagged
 * with that server name. Each call hands the server name and local flag to a new
 * EventTraceSessionConf. CheckSettings only reads the current sessions, while ConfigureSettings
 * may overwrite them. Neither call needs the other to have run first.
 */
using System.Collections.Generic;
using SCMLib.EventLogManagement.EventTracing.PLA;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.AuditConfigurator
{
    internal class EventTraceSessionChecker
    {
        #region Private Fields

        private readonly string serverName;
        private readonly bool isLocalMachine;

        #endregion Private Fields

        #region Public Constructors

        public EventTraceSessionChecker(string server, bool isLocalMachine)
        {
            serverName = server;
            this.isLocalMachine = isLocalMachine;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// A false result from the conf check adds an ErrorNoValidEtsFound error, and any names
        /// gathered in wrongSettingsList are joined into one WrongEventLogSettings error.
        /// Exceptions from the conf are not caught here, such as the one thrown when the running
        /// set has no WSA collector.
        /// </summary>
        public ICollection<Error> CheckSettings()
        {
            List<Error> errors = new List<Error>();
            List<string> wrongSettingsList = new List<string>();
            ErrorsToList3 list = new ErrorsToList3(errors);

            EventTraceSessionConf eventTraceSessionConf = new EventTraceSessionConf(serverName, isLocalMachine);
            if (!eventTraceSessionConf.CheckSettings(wrongSettingsList, list))
            {
                list.Add(new Error(SeverityLevel.Error, serverName, Properties.Resources.ErrorNoValidEtsFound));
            }
            if (wrongSettingsList.Count > 0)
            {
                string str = Funcs.CurrentCultureFormatter(Properties.Resources.WrongEventLogSettings, AuditProspector.GenerateProblemStringDefault(wrongSettingsList));
                errors.Add(new Error(SeverityLevel.Error, serverName, str));
            }
            return errors;
        }

        /// <summary>
        /// The only results are the errors the conf adds through the ErrorsToList3 built over the
        /// returned list. showWarings decides whether a policy reset is reported.
        /// </summary>
        public ICollection<Error> ConfigureSettings(bool showWarings)
        {
            ICollection<Error> errors;

            EventTraceSessionConf eventTraceSessionConf = new EventTraceSessionConf(serverName, isLocalMachine);

            errors = new List<Error>();

            eventTraceSessionConf.ConfigureSettings(new ErrorsToList3(errors), showWarings);

            return errors;
        }

        #endregion Public Methods
    }
}

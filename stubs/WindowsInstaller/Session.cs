// Stand-in for the Windows Installer session that the installer hands to a custom action
// (Microsoft.Deployment.WindowsInstaller.Session). It keeps the installer properties and the
// deferred action's CustomActionData in memory, and collects what the action logs and the
// messages it shows, so the actions run here without msi.dll.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class Session
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// An installer property; one never set reads as the empty string.
        /// </summary>
        public string this[string property]
        {
            get { return properties.TryGetValue(property, out string value) ? value : string.Empty; }
            set { properties[property] = value ?? string.Empty; }
        }

        /// <summary>
        /// What a deferred action gets from the installer instead of the properties.
        /// </summary>
        public CustomActionData CustomActionData { get; } = new CustomActionData();

        /// <summary>
        /// The lines written to the installer log, in order.
        /// </summary>
        public List<string> LogLines { get; } = new List<string>();

        /// <summary>
        /// The messages shown through Message, in order.
        /// </summary>
        public List<Record> Messages { get; } = new List<Record>();

        public void Log(string msg)
        {
            LogLines.Add(msg);
        }

        public void Log(string format, params object[] args)
        {
            LogLines.Add(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public void Message(InstallMessage messageType, Record record, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton)
        {
            Messages.Add(record);
        }
    }
}

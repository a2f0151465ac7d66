/*
 * Reads and writes single user-scoped settings directly in the config file of the assembly that
 * defines the given settings type, finding each value by XPath under userSettings and the type's
 * full name. Every call reloads the file from disk under one lock per instance, so edits made by
 * other processes are seen. Saving writes only when the value has changed, then raises
 * PropertyChanged after the lock is released.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Xml;

namespace Ellavan.ALE.Infrastructure.API.Helpers
{
    public class SettingsManager : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly string _settingsFile;
        private readonly string _settingsTypeName;

        private readonly object _lockObject;

        public SettingsManager(Type settingsType)
        {
            _settingsFile = ConfigurationManager.OpenExeConfiguration(settingsType.Assembly.Location).FilePath;
            _settingsTypeName = settingsType.FullName;

            _lockObject = new object();
        }

        public string GetValue(string propertyName)
        {
            lock (_lockObject)
            {
                // A null resolver stops the loader from fetching external DTDs or entities.
                var config = new XmlDocument { XmlResolver = null };
                config.Load(_settingsFile);
                var node = GetElement(propertyName, config);
                return node.ChildNodes[0].InnerText;
            }
        }

        public void SaveValue(string propertyName, string value)
        {
            lock (_lockObject)
            {
                var config = new XmlDocument { XmlResolver = null };
                config.Load(_settingsFile);
                var node = GetElement(propertyName, config);
                // Returning here skips both the save and the change event.
                if (node.ChildNodes[0].InnerText == value)
                    return;
                node.ChildNodes[0].InnerText = value;
                config.Save(_settingsFile);
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private XmlNode GetElement(string propertyName, XmlDocument config) => config
            .SelectSingleNode($"//configuration/userSettings/{_settingsTypeName}/setting[@name='{propertyName}']/value");
    }
}

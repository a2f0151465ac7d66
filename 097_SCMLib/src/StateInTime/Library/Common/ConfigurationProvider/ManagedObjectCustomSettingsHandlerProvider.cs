/*
 * Keeps one converted value per managed object id. The values come from node change callbacks of a
 * ConfigurationManager, which this object registers with on construction and leaves on Dispose.
 * Get returns the stored value for an id, or the constructor's default when none is stored.
 */
using Ellavan.AuditCore;
using SCMLib.ConfigurationManagement;
using SCMLib.StateInTime.Library.Common.Provider;
using SCMLib.StateInTime.Library.Common.Threading;
using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.Library.Common.ConfigurationProvider
{
    public class ManagedObjectCustomSettingsHandlerProvider<T> : IManagedObjectProvider<T>, ICustomSettingHandler2 
    {
        private readonly T defaultValue;
        private readonly string customSettingsPath;
        private readonly Func<IACNode, T> convertFunction;
        private readonly ConfigurationManager configurationManager;
        private readonly IDictionary<string, T> managedObjectToCustomSettings;

        public ManagedObjectCustomSettingsHandlerProvider(ConfigurationManager configurationManager, string customSettingsPath, Func<IACNode, T> convertFunction, T defaultValue)
        {
            this.defaultValue = defaultValue;
            this.customSettingsPath = customSettingsPath;
            managedObjectToCustomSettings = new ThreadSafeDictionary<string, T>();
            // Only the converter and the manager are checked; the path and the default may be
            // null.
            if (convertFunction == null)
            {
                throw new ArgumentNullException("convertFunction");
            }
            if (configurationManager == null)
            {
                throw new ArgumentNullException("configurationManager");
            }
            this.convertFunction = convertFunction;
            this.configurationManager = configurationManager;
            // Registration comes last so every field is set before the manager holds this handler.
            Attach();
        }

        public string Path => customSettingsPath;

        public void OnNodeChange(IACNode node, string mpGuid)
        {
            // A null node means the settings for that id are gone, so its entry is dropped and Get
            // falls back to the default.
            if (node == null)
            {
                if (managedObjectToCustomSettings.ContainsKey(mpGuid))
                {
                    managedObjectToCustomSettings.Remove(mpGuid);
                }
                return;
            }
            // A non-null node replaces the entry, so repeated changes for one id keep only the
            // latest conversion. An exception from the converter leaves the old entry in place.
            managedObjectToCustomSettings[mpGuid] = this.convertFunction(node);
        }

        public T Get(string managedObjectId)
        {
            if (managedObjectToCustomSettings.TryGetValue(managedObjectId, out T value))
            {
                return value;
            }
            return this.defaultValue;
        }

        public void Dispose()
        {
            Detach();
        }

        private void Attach()
        {
            this.configurationManager.AddCustomSettingsHandler2(this);
        }

        private void Detach()
        {
            this.configurationManager.RemoveCustomSettingsHandler2(this);
        }
    }
}

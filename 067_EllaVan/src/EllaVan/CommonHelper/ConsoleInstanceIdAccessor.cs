using System;

namespace EllaVan.CommonHelper
{
    /// <summary>
    /// The console's instance identifier, kept in the console's registry key.
    /// </summary>
    public static class ConsoleInstanceIdAccessor
    {
        private const string InstanceIdentificatorValueName = "InstanceIdentificator";

        /// <summary>
        /// Returns the stored identifier; when there is none, a new one is stored and returned.
        /// </summary>
        public static string CheckInstanceIdentificator()
        {
            string instanceIdentificator;
            if (ConsoleRegistryAccessor.TryGetValue<string>(InstanceIdentificatorValueName, out instanceIdentificator)
                && !string.IsNullOrEmpty(instanceIdentificator))
            {
                return instanceIdentificator;
            }

            instanceIdentificator = Guid.NewGuid().ToString();
            ConsoleRegistryAccessor.SetValue<string>(InstanceIdentificatorValueName, instanceIdentificator);
            return instanceIdentificator;
        }
    }
}

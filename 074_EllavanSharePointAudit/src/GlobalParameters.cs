/*
 * Holds fixed identifiers shared across the audit code: two GUIDs, the names of properties under
 * which configuration and build data are stored, and the log source name.
 */
using System;
using System.Reflection;

namespace Ellavan.SharePoint.Audit
{
    internal static class GlobalParameters
    {
        /// <summary>
        /// PropertyStorageModel reads property values from the feature with this id.
        /// </summary>
        public static readonly Guid FarmFeatureId = new Guid("003b998f-3b94-4a6e-969c-a64179cd8398");
        public static readonly Guid SolutionId = new Guid("b715181d-57dd-4d9f-9969-b79612dcbd54");
        
        public const string EventServiceConfigurationPropertyName = "EventServiceConnectionConfiguration";

        [Obfuscation(Feature = "renaming", Exclude = true)]
        public const string EventReceiversConfigurationPropertyName = "EventReceiversConfiguration";

        [Obfuscation(Feature = "renaming", Exclude = true)]
        public const string SolutionBuildVersionPropertyName = "BuildVersion";

        public const string EventsThresholdPropertyName = "EventsThreshold";

        public const string EllavanSourceLogName = "Ellavan.SharePoint.Audit";
    }
}

using System.IO;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Names of the lists CRVMObjectHandler loads (omit rules, property lists, maps, caches) and of
    /// the embedded defaults. Their texts were not shipped, so each file is named after its entry.
    /// BypassOutfile cuts the program's path at its last folder separator, so the preserved
    /// property lists are read next to the executable.
    /// </summary>
    public static class Prospector
    {
        public const string CachedUnmappedObjects = "CachedUnmappedObjects";

        public const string DefaultDependents = "DefaultDependents";

        public const string DefaultListing = "DefaultListing";

        public const string DefaultProperties = "DefaultProperties";

        public const string ExtraPropertiesFile = "ExtraPropertiesFile";

        public const string HandleObjectWithNotation = "HandleObjectWithNotation";

        public const string JavelinFileName = "JavelinFileName";

        public const string MapCrvmFileName = "MapCrvmFileName";

        public const string MapObjFile = "MapObjFile";

        public const string ObjectRenames = "ObjectRenames";

        public const string OmitPropertiesOfObj = "OmitPropertiesOfObj";

        public const string OmitUpgradeTemplate = "OmitUpgradeTemplate";

        public const string OmittedCollectedObjects = "OmittedCollectedObjects";

        public const string OmittedObjects = "OmittedObjects";

        public const string OmittedProperties = "OmittedProperties";

        public const string OmittedUpgradeProperties = "OmittedUpgradeProperties";

        public const string PropertiesListFile = "PropertiesListFile";

        public const string SkipCrvmFileName = "SkipCrvmFileName";

        public static readonly string[] DefaultPrincipalValues = { "DefaultPrincipalValues0", "DefaultPrincipalValues1" };

        public static readonly string BypassOutfile = Path.DirectorySeparatorChar.ToString();
    }
}

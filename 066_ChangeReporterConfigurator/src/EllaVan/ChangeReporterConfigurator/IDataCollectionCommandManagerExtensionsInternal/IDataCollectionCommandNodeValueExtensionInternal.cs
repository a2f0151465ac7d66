/*
 * Command strings written to, and matched from, the command node attribute.
 */
namespace EllaVan.ChangeReporterConfigurator.IDataCollectionCommandManagerExtensionsInternal
{
    internal static class IDataCollectionCommandNodeValueExtensionInternal
    {
        public const string Start = "Start";

        public const string Stop = "Stop";
    }
}

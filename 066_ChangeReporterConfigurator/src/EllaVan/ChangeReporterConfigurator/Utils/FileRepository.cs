namespace EllaVan.ChangeReporterConfigurator.Utils
{
    /// <summary>
    /// The XML file repository the facade hands to the store manager and the subscriptions
    /// service.
    /// </summary>
    internal sealed class FileRepository
    {
        private readonly XmlFile file;

        public FileRepository(XmlFile file)
        {
            this.file = file;
        }
    }

    internal sealed class XmlFile
    {
        private readonly PathProvider pathProvider;

        public XmlFile(PathProvider pathProvider)
        {
            this.pathProvider = pathProvider;
        }
    }

    internal sealed class PathProvider
    {
    }
}

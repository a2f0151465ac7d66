namespace Ellavan.Spa.Core.Configurations
{
    /// <summary>
    /// One audited item's entry in the host configuration file: its key, folder, version, display
    /// name and the name of the service instance that audits it.
    /// </summary>
    public class SpaServiceConfiguration : HostItemConfiguration<HostItemKey>
    {
        public SpaServiceConfiguration()
            : base(new HostItemKey())
        {
        }

        public SpaServiceConfiguration(HostItemKey key)
            : base(key)
        {
        }

        public string ServiceName { get; set; }

        /// <summary>
        /// The SharePoint farm the item audits, stamped by 005's configuration task so that no two
        /// items audit one farm.
        /// </summary>
        public System.Guid FarmId { get; set; }
    }
}

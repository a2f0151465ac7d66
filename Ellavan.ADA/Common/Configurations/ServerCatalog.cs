namespace Ellavan.ADA.Common.Configurations
{
    /// <summary>An Exchange server in an audit scope: its name and the domain controller it was installed against.</summary>
    public class ServerCatalog
    {
        public string ServerName { get; set; }

        public string InstallationDomainController { get; set; }
    }
}

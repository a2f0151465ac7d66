/*
 * Plain settings holder for the public API endpoint: an on/off switch, port, HTTP or HTTPS
 * protocol, certificate thumbprint and store, plus reporting settings and meta-store data.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public class PublicApiSettings
    {
        public enum HttpProtocol
        {
            Http = 0,
            Https = 1
        }

        public bool Enabled { get; set; }

        public int Port { get; set; }

        public HttpProtocol Protocol { get; set; }

        public string Thumbprint { get; set; }

        public string Store { get; set; }

        public SQLReportingSettings ReportingSettings { get; set; }

        public AuditedSystemMetaStoreData MetaStore { get; set; }
    }
}

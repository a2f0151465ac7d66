/*
 * Describes this product through a lazily created, cached ProductInfo whose values are fixed in
 * code, except the version, which comes from the executing assembly. Get returns the cached
 * instance and builds it on first use through CreateInstance. CreateInstance sets every value
 * through private setters, so callers only read the data.
 */
using System;
using System.Reflection;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Core.Configurations.Interfaces;
using Nodes = Ellavan.Spa.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.Spa.Core
{
    public class ProductInfo
        : IProductInfo
    {
        private static readonly Guid auditSystemId = new Guid("47BE07B9-9B50-4EF3-A818-9D411A6C8E94");
        /// <summary>
        /// Read once during type initialization from the collector node's Name.
        /// </summary>
        private static readonly string collectorId = Nodes.AuditedSystems.SpaCollectorNode.Name;

        public string ProductName { get; private set; }

        /// <summary>
        /// Each property has a private setter and a matching private Set method. CreateInstance is
        /// the only shown caller of these Set methods.
        /// </summary>
        private void SetProductName(string value) { this.ProductName = value; }

        public int SubProductCode { get; private set; }

        private void SetSubProductCode(int value) { this.SubProductCode = value; }

        public string SubProductName { get; private set; }

        private void SetSubProductName(string value) { this.SubProductName = value; }

        public string ShortSubProductName { get; private set; }

        private void SetShortSubProductName(string value) { this.ShortSubProductName = value; }

        public Guid AuditSystemId { get; private set; }

        private void SetAuditSystemId(Guid value) { this.AuditSystemId = value; }

        public string AuditSystemName { get; private set; }

        private void SetAuditSystemName(string value) { this.AuditSystemName = value; }

        public string AuditSystemNameShortering { get; private set; }

        private void SetAuditSystemNameShortering(string value) { this.AuditSystemNameShortering = value; }

        public string AppName { get; private set; }

        private void SetAppName(string value) { this.AppName = value; }

        public string FolderName { get; private set; }

        private void SetFolderName(string value) { this.FolderName = value; }

        private Version m_Version;

        /// <summary>
        /// Returns a clone on each read, so a caller never holds the stored Version object itself.
        /// </summary>
        public Version Version { get { return (Version)m_Version.Clone(); } }

        public EventLogInfo AuditSystemEventLog { get; private set; }

        private void SetAuditSystemEventLog(EventLogInfo value) { this.AuditSystemEventLog = value; }

        public string CollectorId { get; private set; }

        private void SetCollectorId(string value) { this.CollectorId = value; }

        private static ProductInfo m_Instance;

        /// <summary>
        /// Creates the instance only while m_Instance is still null. Later calls return that same
        /// stored object.
        /// </summary>
        static public ProductInfo Get()
        {
            ProductInfo retVal = m_Instance;
            if (retVal == null)
                m_Instance = retVal = CreateInstance();

            return retVal;
        }

        static private ProductInfo CreateInstance()
        {
            ProductInfo retVal = new ProductInfo();
            retVal.SetProductName("Spa");
            retVal.SetSubProductCode(13);
            retVal.SetSubProductName("SharePoint Audit");
            retVal.SetShortSubProductName("Spa");
            // Uses the static GUID declared above, so every instance reports the same audit system
            // id.
            retVal.SetAuditSystemId(auditSystemId);
            retVal.SetAuditSystemName("SharePoint");
            retVal.SetAuditSystemNameShortering("sp");
            // Assembly.GetExecutingAssembly resolves to the assembly that contains this class. The
            // reported version therefore follows that assembly's build, not the host process.
            Version assemblyVersion = GetExecutingAssemblyVersion();
            retVal.m_Version = assemblyVersion;
            retVal.SetAppName("SharePoint");
            retVal.SetFolderName("Spa");
            retVal.SetAuditSystemEventLog(new EventLogInfo("Spa", "Ellavan Spa Application"));
            retVal.SetCollectorId(collectorId);
            return retVal;
        }

        static private Version GetExecutingAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}

/*
 * Defines the XML shape of a report's linked report list and stores it inside the report as a
 * custom property. Serialized, it is a LinkedReportList root element with one LinkedReport element
 * per entry directly beneath it, each carrying its path in a Path attribute. The accessor reads
 * and writes that XML text through the report's XML and persists changes with Save.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace EllaVan.SQLReportViewer
{
    [System.Serializable]
    [XmlRoot(ElementName = "LinkedReportList", IsNullable = false)]
    public class LinkedReportsConfiguration
    {
        private List<LinkedReport> _LinkedReport = new List<LinkedReport>();
        [XmlElement(ElementName = "LinkedReport")]
        public List<LinkedReport> LinkedReports
        {
            get { return _LinkedReport; }
            set { _LinkedReport = value; }
        }
    }
    [System.Serializable]
    public class LinkedReport
    {
        /// <summary>
        /// A path that is never assigned stays an empty string rather than null.
        /// </summary>
        private string _Path = string.Empty;
        [XmlAttribute("Path")]
        public string Path
        {
            get { return _Path; }
            set { _Path = value; }
        }
    }
    public static class LinkedReportsConfigurationAccessor
    {
        public static LinkedReportsConfiguration Load(Report report)
        {
            return LoadCore(new ReportXML(report));
        }

        public static void Save(Report report, LinkedReportsConfiguration linkedReportsConfiguration)
        {
            var linkedReportsProperty = LinkedReportsController.Save(linkedReportsConfiguration);
            var reportXml = new ReportXML(report);
            reportXml.SetCustomProperty(ReportingConstants.LinkedReportsCustomPropertyName, linkedReportsProperty);
            reportXml.Save();
        }

        private static LinkedReportsConfiguration LoadCore(ReportXML reportXml)
        {
            var linkedReportsProperty = reportXml.GetCustomProperty(ReportingConstants.LinkedReportsCustomPropertyName);
            // A missing or empty property returns null rather than an empty configuration, so
            // callers must handle null.
            if (string.IsNullOrEmpty(linkedReportsProperty))
            {
                return null;
            }

            return LinkedReportsController.Load(linkedReportsProperty);
        }
    }
}

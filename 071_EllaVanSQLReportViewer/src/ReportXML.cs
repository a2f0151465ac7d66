using System;
using System.Xml;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// A report's definition file (.rdl) loaded as XML: its custom properties, description,
    /// subreports and drillthrough links. Save writes changes back to the same file.
    /// </summary>
    public class ReportXML
    {
        private const string ReportTypePropertyName = "ReportType";
        private readonly string _path;
        private readonly XmlDocument _document = new XmlDocument();

        public ReportXML(Report report)
        {
            _path = report.SourcePath;
            _document.Load(_path);
        }

        public string Description
        {
            get
            {
                XmlNodeList nodes = _document.GetElementsByTagName("Description");
                return nodes.Count == 0 ? string.Empty : nodes[0].InnerText;
            }
        }

        /// <summary>
        /// Snapshot when the ReportType custom property says so, Regular otherwise.
        /// </summary>
        public ReportType ReportType
        {
            get
            {
                return string.Equals(GetCustomProperty(ReportTypePropertyName), ReportType.Snapshot.ToString(), StringComparison.OrdinalIgnoreCase)
                    ? ReportType.Snapshot
                    : ReportType.Regular;
            }
        }

        public string GetCustomProperty(string name)
        {
            return CustomPropertiesParser.GetCustomProperty(_document, name);
        }

        public void SetCustomProperty(string name, string value)
        {
            CustomPropertiesParser.SetCustomProperty(_document, name, value);
        }

        public int GetSubReportsCount()
        {
            return _document.GetElementsByTagName("Subreport").Count;
        }

        public void GetDrillthroughReports(Action<XmlNode> callback)
        {
            DrillthroughReportsParser.Parse(_document, callback);
        }

        public void Save()
        {
            _document.Save(_path);
        }
    }
}

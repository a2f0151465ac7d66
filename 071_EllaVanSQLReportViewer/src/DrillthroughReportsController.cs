/*
 * Loads a report's XML, hands each drillthrough report node to a callback, and can write the
 * document back. Save uses the document from the latest Enumerate, so it throws if Enumerate was
 * never called.
 */
using System;
using System.Xml;

namespace EllaVan.SQLReportViewer
{
    public class DrillthroughReportsController
    {
        private ReportXML _reportXml;

        public void Enumerate(Report report, Action<XmlNode> EnumFunc)
        {
            SetReportXml(new ReportXML(report));
            GetReportXml().GetDrillthroughReports(EnumFunc);
        }

        public void Save()
        {
            GetReportXml().Save();
        }

        private ReportXML GetReportXml()
        {
            return _reportXml;
        }
        private void SetReportXml(ReportXML value)
        {
            _reportXml = value;
        }
    }
}

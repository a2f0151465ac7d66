/*
 * Calls the callback once for each DrillthroughReport element at any depth of the document, in
 * document order.
 */
using System;
using System.Xml;

namespace EllaVan.SQLReportViewer
{
    internal static class DrillthroughReportsParser
    {
        private static readonly string s_drillthroughReportNodeName = "DrillthroughReport";

        public static void Parse(XmlDocument document, Action<XmlNode> callback)
        {
            ParseDrillThroughReports(document, callback);
        }

        private static void ParseDrillThroughReports(
            XmlDocument document, Action<XmlNode> callback)
        {
            XmlNode current = null;
            // The returned list is live, so a callback that adds or removes DrillthroughReport
            // elements changes which nodes are visited.
            var elementsByTagName = document.GetElementsByTagName(s_drillthroughReportNodeName);
            if (elementsByTagName.Count > 0)
            {
                foreach (XmlNode node in elementsByTagName)
                {
                    current = node;
                    callback(current);
                }
            }
        }
    }
}

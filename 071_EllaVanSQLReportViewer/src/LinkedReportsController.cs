/*
 * Converts a linked reports configuration to and from its XML string through XmlUtility; the
 * result of Load is what the accessor returns for a non-empty property.
 */
using PrivaLio;

namespace EllaVan.SQLReportViewer
{
    public static class LinkedReportsController
    {
        public static LinkedReportsConfiguration Load(string linkedReportsConfiguration)
        {
            return XmlUtility.XmlStr2Obj<LinkedReportsConfiguration>(linkedReportsConfiguration);
        }

        public static string Save(LinkedReportsConfiguration linkedReportsConfiguration)
        {
            return XmlUtility.Obj2XmlStr<LinkedReportsConfiguration>(linkedReportsConfiguration);
        }
    }
}

/*
 * Builds the request that reads the audit configuration; it carries only the operation element.
 */
using System.Xml;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode
{
    internal class FileserviceAuditConfigMessage : NaMessage
    {
        public FileserviceAuditConfigMessage()
        {
            XmlElement opElement = Xml.CreateElement("fileservice-audit-config-get");
            Xml["netapp"].AppendChild(opElement);
        }
    }
}

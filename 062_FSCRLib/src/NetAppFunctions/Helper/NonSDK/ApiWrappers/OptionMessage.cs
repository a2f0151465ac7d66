/*
 * Builds option requests under the netapp root. The one-argument constructor makes an option-get
 * that holds the option name. The two-argument constructor makes an option-set that holds the name
 * and the value, in that order.
 */
using System.Xml;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers
{
    public class OptionMessage : NaMessage
    {
        /// <summary>
        /// Same text as the value element name used by the set request.
        /// </summary>
        public const string NetappValue = "value";

        public OptionMessage(string option)
        {
            XmlElement nameNode = this.Xml.CreateElement("name");
            nameNode.InnerText = option;
            XmlElement getNode = this.Xml.CreateElement("option-get");
            getNode.AppendChild(nameNode);
            this.Xml["netapp"].AppendChild(getNode);
        }

        public OptionMessage(string option, string value)
        {
            XmlElement nameNode = this.Xml.CreateElement("name");
            nameNode.InnerText = option;
            XmlElement valueNode = this.Xml.CreateElement("value");
            valueNode.InnerText = value;
            XmlElement setNode = this.Xml.CreateElement("option-set");
            setNode.AppendChild(nameNode);
            setNode.AppendChild(valueNode);
            this.Xml["netapp"].AppendChild(setNode);
        }
    }
}

/*
 * Builds a request holding one empty element under the body, and reads the root name from the
 * first matching element of the reply once the status has been checked.
 */
using System.Xml;
using FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers
{
    internal class RootNameMessage : NaMessage
    {
        public RootNameMessage()
        {
            XmlElement el = Xml.CreateElement(v.mv(912345738));
            //append to the body node
            Xml[v.mv(912344935)].AppendChild(el);
        }
    }

    internal class RootNameResultMessage : ResultMessage
    {
        public NaRootName RootName
        {
            get
            {
                Result.CheckStatus();
                NaRootName name = new NaRootName();
                XmlNodeList data = Xml.GetElementsByTagName(v.mv(912346074));
                // Only the first match is used.
                name.Name = data[0].InnerText;
                return name;
            }
        }
    }
}

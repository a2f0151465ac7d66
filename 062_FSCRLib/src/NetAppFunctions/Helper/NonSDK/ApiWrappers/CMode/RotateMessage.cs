/*
 * A request whose body is a single empty element named by ElementNames.LogRotateInfo, appended
 * under the netapp root node; it takes no arguments.
 */
using System.Xml;
using ElementNames = FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.Constants.CMode.ElementNames;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode
{
    internal class RotateMessage : NaMessage
    {
        public RotateMessage()
        {
            var logRotateInfoElem = Xml.CreateElement(ElementNames.LogRotateInfo);
            Xml[Node.NetApp].AppendChild(logRotateInfoElem);
        }
    }
}

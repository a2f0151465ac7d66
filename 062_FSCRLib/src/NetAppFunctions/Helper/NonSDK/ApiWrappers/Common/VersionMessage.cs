/*
 * A request for the system version: an empty system-get-version element under the netapp root,
 * with no parameters. VersionResultMessage reads the reply.
 */
using System.Xml;
using global::FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers;
using ElementNames = global::FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.Constants.Common.ElementNames;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.Common
{
    internal class VersionMessage : NaMessage
    {
        public VersionMessage()
        {
            XmlElement system_versionNode = Xml.CreateElement("system-get-version");
            Xml[Node.NetApp].AppendChild(system_versionNode);
        }
    }
}

/*
 * Describes one connected device for XML state, with the type and device-instance numbers as
 * attributes and the rest as elements. DevChild nests a single child as another element named
 * Device, so nested devices form a chain rather than a list.
 */
using System.Xml.Serialization;

namespace PrivaLio.AgentState
{
    public class Device
    {
        [XmlAttribute]
        public string DevType;
        [XmlAttribute]
        public int DevInst;
        [XmlAttribute]
        public int ParentDevInst;
        public bool IsHeldForEject;
        public string ConnectingTime;
        public Device.pluggedInBy PluggedInBy;
        public bool Blocked;
        public bool Success;
        public string Reason;
        public string LocationInfo;
        public string FriendlyName;
        public string DeviceID;
        public string HardwareID;
        public bool IsRemovable;
        [XmlElement("Device")]
        public Device DevChild;

        /// <summary>
        /// Records who plugged the device in, by SID and name; both start empty.
        /// </summary>
        public class pluggedInBy
        {
            public string SID = string.Empty;
            public string Name = string.Empty;

            public pluggedInBy()
            {
            }
        }
    }
}

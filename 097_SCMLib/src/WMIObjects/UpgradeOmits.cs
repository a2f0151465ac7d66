using System.Collections.Generic;
using System.Xml.Serialization;
using SCMLib.Properties;

namespace SCMLib.WMIObjects
{
    /// <summary>
    /// During the upgrade some shitty code bugs may occur, where events are generated that should not happen.
    /// To workaround this UpgradeOmits are used.
    /// </summary>
    public class UpgradeOmits
    {        
        public UpgradeOmits()
        {            
        }

        readonly List<UpgradeAction> upgradeList = new List<UpgradeAction>();

        public List<UpgradeAction> UpgradeList
        {
            get { return upgradeList; }
        }

        private static readonly XmlSerializer xmlSerializerUpgradeOmits = new XmlSerializer(typeof(UpgradeOmits));

        /// <summary>
        /// Deserialized anew from the embedded omitupgrade resource on each call; the serializer is
        /// cached because building one is costly.
        /// </summary>
        public static UpgradeOmits GetUpgradeOmits()
        {
            return XmlHelper.XmlDeserialize<UpgradeOmits>(Resources.omitupgrade.ToString(), xmlSerializerUpgradeOmits);
        }
    }
}

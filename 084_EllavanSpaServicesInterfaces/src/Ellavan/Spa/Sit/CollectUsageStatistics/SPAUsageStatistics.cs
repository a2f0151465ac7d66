/*
 * Data contract carrying usage figures for one item: identifiers, an optional site collection
 * count and storage usage, and a SharePoint version string, with ToString producing one labelled
 * line per member.
 */
using System.Runtime.Serialization;
using System.Text;

namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
	[DataContract]
	public class SPAUsageStatistics
	{
		[DataMember]
		public string ItemId { get; set; }

		[DataMember]
		public string ContainerId { get; set; }

		[DataMember]
		public long? SiteCollectionsCount { get; set; }

		[DataMember]
		public long? StorageUsage { get; set; }

		[DataMember]
		public string SharePointVersion { get; set; }

        /// <summary>
        /// Null strings and null counts appear as empty text after their label, since concatenation
        /// and string.Format render null as empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sbInfo = new StringBuilder();
            sbInfo
                .AppendLine("ItemId: " + this.ItemId)
                .AppendLine("ContainerId: " + this.ContainerId)
                .AppendLine(string.Format("SiteCollectionsCount: {0}", SiteCollectionsCount))
                .AppendLine(string.Format("StorageUsage: {0}", StorageUsage))
                .AppendLine("SharePointVersion: " + this.SharePointVersion);
            return sbInfo.ToString();
        }
	}
}

/*
 * Holds the data a change report is built from, and XmlSerializer writes it under a root element
 * named Model. The constructor sets default metadata, an empty summary, the wrapped change items
 * and a Success state. Callers then overwrite whatever they need before serializing.
 */
namespace FSCRLib.Reporting
{
    using Ellavan.Common.Reports.Email.Models;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Model")]
    public class FsaReportModel
    {
        public FsaReportModel(IEnumerable<ChangeItem> data)
        {
            this.ReportMetadata = new Metadata();
            this.ReportSummary = new Summary();
            this.ReportChangeData = new XmlSerializableEnumerable<ChangeItem>(data, Environment.TicksConverter);
            this.ReportStatus = CollectionState.Success;
        }

        [XmlElement(ElementName = "Metadata")]
        public Metadata ReportMetadata { get; set; }

        [XmlElement(ElementName = "Changes")]
        public XmlSerializableEnumerable<ChangeItem> ReportChangeData;

        [XmlElement(ElementName = "Summary")]
        public Summary ReportSummary { get; set; }

        /// <summary>
        /// This property has no XmlElement attribute, so XmlSerializer writes it under its own
        /// property name.
        /// </summary>
        public bool ContainsChangesInAttachment { get; set; }

        public bool IsFirstCollection { get; set; }

        [XmlElement(ElementName = "AuditAutoConfigState")]
        public bool AuditAutoConfigState { get; set; }

        [XmlElement(ElementName = "State")]
        public CollectionState ReportStatus { get; set; }
    }
}

/*
 * Holds how reports are delivered: a set of recipients, the daily start time as a TimeSpan carried
 * in ticks, and the e-mail report format, which defaults to Html. The set can only be replaced
 * through ResetRecipients or a constructor, and Clone goes through the copy constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Services.Interfaces
{
    [Serializable]
    [DataContract]
    public class DeliverySettings : ICloneable<DeliverySettings>
    {
        /// <summary>
        /// Backing set for Recipients, which has no setter.
        /// </summary>
        private HashSet<Recipient> recipients;

        public DeliverySettings()
        {
            ResetRecipients();
            ResetStartDailyReport();
            ReportType = EmailReportType.Html;
        }

        public DeliverySettings(DeliverySettings other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");        
            }
            // A new set is built from other's recipients, so adding to or removing from the clone
            // leaves the source set unchanged.
            recipients = new HashSet<Recipient>(other.Recipients);
            StartDailyReport = other.StartDailyReport;
            ReportType = other.ReportType;
        }

        [DataMember]
        public HashSet<Recipient> Recipients
        {
            get { return recipients; }
        }

        [XmlIgnore]
        public TimeSpan StartDailyReport { get; set; }

        [XmlElement("StartDailyReport")]
        [DataMember]
        public long StartDailyReportTicks
        {
            get { return StartDailyReport.Ticks; }
            set
            {
                StartDailyReport = new TimeSpan(value);
            }
        }

        public DeliverySettings Clone()
        {
            return new DeliverySettings(this);
        }

        [DataMember(IsRequired = true)]
        public EmailReportType ReportType { get; set; }

        /// <summary>
        /// XmlSerializer calls this by its naming convention, so a null or empty set is left out of
        /// the XML.
        /// </summary>
        public bool ShouldSerializeRecipients()
        {
            return Recipients != null && Recipients.Count > 0;
        }

        public void ResetRecipients()
        {
            recipients = new HashSet<Recipient>();
        }

        public void ResetStartDailyReport()
        {
            StartDailyReport = new TimeSpan();
        }

        /// <summary>
        /// Data contract deserialization skips constructors, so an empty set is created here before
        /// the recipients member is read.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext ctx)
        {
            if (recipients == null)
            {
                ResetRecipients();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Common.Core.Configurations.Interfaces
{
    /// <summary>
    /// E-mail report settings: the recipients keyed by Guid, the report kinds, the delivery time
    /// and the period. The copy constructor builds a new dictionary over the same recipients.
    /// </summary>
    public class ReportConfiguration
    {
        private readonly IDictionary<Guid, Recipient> recipients;

        public ReportConfiguration()
        {
            recipients = new Dictionary<Guid, Recipient>();
        }

        public ReportConfiguration(ReportConfiguration other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            recipients = other.Recipients.ToDictionary(kv => kv.Key, kv => kv.Value);
            EmailReportType = other.EmailReportType;
            DeliveryTime = other.DeliveryTime;
            Period = other.Period;
        }

        public IDictionary<Guid, Recipient> Recipients
        {
            get { return recipients; }
        }

        public EmailReportType EmailReportType { get; set; }

        public TimeSpan DeliveryTime { get; set; }

        public TimeSpan Period { get; set; }
    }
}

using System;

namespace EllaVan.CommonReports
{
    public partial class SubscriptionSenderException
    {
        public SubscriptionSenderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

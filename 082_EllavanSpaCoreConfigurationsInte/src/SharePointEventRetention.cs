using System;

namespace Ellavan.Spa.Core.Configurations.Interfaces
{
    /// <summary>
    /// How long collected SharePoint events are kept.
    /// </summary>
    public class SharePointEventRetention
    {
        public SharePointEventRetention()
        {
        }

        public SharePointEventRetention(SharePointEventRetention other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            Enabled = other.Enabled;
            Period = other.Period;
        }

        public bool Enabled { get; set; }

        public TimeSpan Period { get; set; }
    }
}

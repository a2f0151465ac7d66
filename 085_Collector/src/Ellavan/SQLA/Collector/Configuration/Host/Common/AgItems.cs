using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Collector.Configuration.Host.Common
{
    /// <summary>
    /// XML serializable collection of availability group items 
    /// </summary>
    [Serializable]
    public class AgItems
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AgItems"/> class.
        /// </summary>
        public AgItems()
        {
            // Starts with an empty list so that a serialized collection with no items still loads
            // as empty rather than null.
            Items = new List<AgItem>();
        }

        /// <summary>
        /// Gets or sets collection of availability group items 
        /// </summary>
        public List<AgItem> Items { get; set; }
    }
}

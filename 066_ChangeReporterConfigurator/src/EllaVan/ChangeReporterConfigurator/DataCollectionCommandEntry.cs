/*
 * Plain holder pairing customer and OU Guids with a command timestamp.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    internal sealed class DataCollectionCommandEntry
    {
        public Guid CustomerId { get; set; }

        public Guid OuId { get; set; }

        public DateTime CommandDateTime { get; set; }
    }
}

/*
 * Entity row in the Investigations table that holds a user SID, a duration stored as a double, an
 * end date, and a day range that must fit in a byte (0 to 255).
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Ellavan.ALE.UsageStatistics.Entities
{
    [Table("Investigations")]
    internal sealed class StatisticsInvestigation
    {
        [Key]
        public int Id { get; set; }
        public string UserSid { get; set; }
        public double Duration { get; set; }
        public DateTime EndDate { get; set; }
        public byte DaysRange { get; set; }
    }
}

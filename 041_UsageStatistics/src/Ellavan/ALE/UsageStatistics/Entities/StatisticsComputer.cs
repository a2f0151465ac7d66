/*
 * Entity Framework maps this class to the Computers table, which stores each computer's host name,
 * OS version string and role under an integer key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Ellavan.ALE.DomainModel.Network;
namespace Ellavan.ALE.UsageStatistics.Entities
{
    [Table("Computers")]
    internal sealed class StatisticsComputer
    {
        [Key]
        public int Id { get; set; }
        public string HostName { get; set; }
        public string OSVersion { get; set; }
        public ComputerRole Role { get; set; }
    }
}

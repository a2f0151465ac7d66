/*
 * Entity row in the Origins table that records one message with its origin type and problem
 * severity, and links it to one investigation and one computer.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Ellavan.ALE.DomainModel.Examining.Reasons;
namespace Ellavan.ALE.UsageStatistics.Entities
{
    [Table("Origins")]
    internal sealed class StatisticsOrigin
    {
        [Key]
        public int Id { get; set; }
        public string Message { get; set; }
        public StatisticsOriginType Type { get; set; }
        public ProblemSeverity Severity { get; set; }
        /// <summary>
        /// Both foreign keys are non-nullable ints, so every origin row needs an existing
        /// investigation and computer.
        /// </summary>
        [ForeignKey(nameof(Investigation))]
        public int InvestigationId { get; set; }
        [ForeignKey(nameof(Computer))]
        public int ComputerId { get; set; }
        public StatisticsInvestigation Investigation { get; set; }
        public StatisticsComputer Computer { get; set; }
    }
}

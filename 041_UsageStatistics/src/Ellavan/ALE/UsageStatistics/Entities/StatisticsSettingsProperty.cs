/*
 * Key-value row in the Settings table, keyed by name, so each setting name appears only once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Ellavan.ALE.UsageStatistics.Entities
{
    [Table("Settings")]
    internal sealed class StatisticsSettingsProperty
    {
        [Key]
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

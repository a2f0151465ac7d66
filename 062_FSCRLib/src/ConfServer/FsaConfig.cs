/*
 * Holds one FSA configuration as fields marked with TranslateMember, so a translator that reads
 * those markers can fill them from Config Server data or write them back. The fields that pass a
 * key name map to a key of that name. The rest pass no name and set ReadOnly = true and
 * MissingRead = Preserve instead. Field initializers set what a new instance holds before any data
 * is read: reports as CSV attachments, ArchiveCsvFile and EnrichAuditLogsWithFileSystemData true,
 * and new, empty objects for each tuning section.
 */
using System.Collections.ObjectModel;

using FSCRLib.ConfServer;
using FSCRLib.TaskInfo;

namespace FSCRLib.ConfServer
{
    /// <summary>
    /// Class is used to translate Config Server data to an FSA configuration object
    /// </summary>
    class FsaConfig
    {
        /// <summary>
        /// The list starts empty rather than null, so recipients can be added or enumerated without
        /// a null check.
        /// </summary>
        [TranslateMember("ReportAddressList")]
        internal Collection<Recipient> ReportAddressList = new Collection<Recipient>();

        [TranslateMember("ReportDisposition")]
        internal EmailReportDisposition ReportDisposition = EmailReportDisposition.CsvAttachment;

        /// <summary>
        /// SiemIntegration and ReportOptions have no initializer, so they start at the default for
        /// their type (false for the flag).
        /// </summary>
        [TranslateMember("SiemIntegration")]
        internal bool SiemIntegration;

        [TranslateMember("ReportOptions")]
        internal ReportOptions ReportOptions;

        /// <summary>
        /// Unlike the fields above, this marker gives no key name and instead sets ReadOnly and
        /// MissingRead.
        /// </summary>
        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal bool ReportAuditAceChanges;  // sacl changes

        [TranslateMember("ArchiveCsvFile")]
        internal bool ArchiveCsvFile = true;

        [TranslateMember("ProcMode")]
        internal ProcessingMode ProcMode;

        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal string AgentHostServer;

        /// <summary>
        /// With no initializer, the mask starts at 0 until a value is read into it.
        /// </summary>
        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int SslProtocolMask;

        /// <summary>
        /// Each settings section from here down starts as a new instance rather than null, so its
        /// members can be reached on a fresh object.
        /// </summary>
        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal ThreadLimitsType ThreadLimits = new ThreadLimitsType();

        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal TimeLimitsType TimeLimits = new TimeLimitsType();

        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal ThreadSettingsType ThreadSettings = new ThreadSettingsType();

        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal OntapFineTuningType OntapFineTuning = new OntapFineTuningType();

        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal IsilonFineTuningType IsilonFineTuning = new IsilonFineTuningType();

        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal AuditAutoConfigType AuditAutoConfig = new AuditAutoConfigType();

        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal ErrorLimitsType ErrorLimits = new ErrorLimitsType();

        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal DfsFineTuningType DfsFineTuning = new DfsFineTuningType();

        /// <summary>
        /// Starts true, unlike the other boolean flags in this class.
        /// </summary>
        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal bool EnrichAuditLogsWithFileSystemData = true;
    }
}

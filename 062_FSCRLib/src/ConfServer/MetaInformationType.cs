/*
 * Describes the MetaInformation section as nested classes whose fields carry TranslateMember
 * markers. Collectors holds collector-wide counts and retry settings, plus one entry stored under
 * the FsaLogCollectorMetaInfoName string that leads to ReportingSettings and its DatabaseVersion.
 * Initializers give a fresh instance a bulk size of 1000, a retry count of 10000, a retry delay of
 * 30000, a multiplier of 1 and a database version of 22.
 */
namespace FSCRLib.ConfServer
{
    /// <summary>
    /// Represents the structure for the MetaInformation section of the configuration for all collectors (ActivityRecordCount in latest builds as "bulk insert")
    /// </summary>
    class MetaInformationType
    {
        [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal CollectorsMetaInfoType Collectors = new CollectorsMetaInfoType();

        internal class CollectorsMetaInfoType
        {
            internal const string FsaLogCollectorMetaInfoName = "850fe1da-0ea6-c1a8-9810-0c1cece30698";

            /// <summary>
            /// TranslateName differs from the field name here, so AcBulkSize is stored under
            /// ActivityRecordCount; the retry fields below are renamed the same way.
            /// </summary>
            [TranslateMember(TranslateName = "ActivityRecordCount", MissingRead = TranslateMember.OnMissingRead.Preserve)]
            internal int AcBulkSize = 1000;

            [TranslateMember(TranslateName = "AuditArchive_CopyRetryCount", MissingRead = TranslateMember.OnMissingRead.Preserve)]
            internal int AcRetryOnBusyMaxCount = 10000;

            [TranslateMember(TranslateName = "AuditArchive_CopyRetryDelayMilliseconds", MissingRead = TranslateMember.OnMissingRead.Preserve)]
            internal int AcRetryOnBusyDelayMs = 30000;

            [TranslateMember(TranslateName = "AuditArchive_CopyRetryDelayMultiplier", MissingRead = TranslateMember.OnMissingRead.Preserve)]
            internal int AcRetryOnBusyMultiplier = 1;

            /// <summary>
            /// Stored under the FsaLogCollectorMetaInfoName string rather than the field name.
            /// Unlike its siblings, it sets no MissingRead option.
            /// </summary>
            [TranslateMember(TranslateName = FsaLogCollectorMetaInfoName)]
            internal CollectorMetaInfoType FsaMeta = new CollectorMetaInfoType();

            internal class CollectorMetaInfoType
            {
                [TranslateMember]
                internal ReportingSettingsMetaInfoType ReportingSettings = new ReportingSettingsMetaInfoType();
            }
        }

        internal class ReportingSettingsMetaInfoType
        {
            [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
            internal int DatabaseVersion = 22;
        }
    }
}

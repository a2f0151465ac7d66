/*
 * Describes the audited-system section of a profile as fields marked with TranslateMember. It
 * groups the collector switch, the collected actions, the state-in-time options, the scope item
 * collection and an extra options block. Field initializers set the values a new instance starts
 * with, and CollectorConfig2 reads and writes these fields through its flat properties.
 */
using System.Web;

using FSCRLib.ConfServer.ConfigMap2;

using FSCRLib.ConfServer.DsoMap2;



namespace FSCRLib.ConfServer.ConfigMap2
{
    class AuditedSystemConfig
    {
        /// <summary>
        /// Carries the translate name "Enabled" in its attribute, and CollectorConfig2.IsEnabled
        /// reads and writes it.
        /// </summary>
        [TranslateMember("Enabled")]
        internal bool CollectorEnabled;

        internal class CollectedActionsType
        {
            [TranslateMember]
            internal bool FailedModificationsEnabled;

            [TranslateMember]
            internal bool FailedReadsEnabled;

            [TranslateMember]
            internal bool SuccessfulReadsEnabled;

            /// <summary>
            /// This is the only collected action on by default, which makes a new configuration
            /// report Changes through CollectorConfig2.ReportOptions.
            /// </summary>
            [TranslateMember]
            internal bool SuccessfulModificationsEnabled = true;
        }



        [TranslateMember(MissingRead=TranslateMember.OnMissingRead.Preserve)]
        internal CollectedActionsType CollectedActions = new CollectedActionsType();

        internal class StateInTimeType
        {
            [TranslateMember]
            internal bool Enabled;

            [TranslateMember]
            internal bool ProvideFilePermissions;

            [TranslateMember(MissingRead=TranslateMember.OnMissingRead.Preserve)]
            internal bool IncludeOwnership;

            /// <summary>
            /// Starts true, while the other state-in-time flags start false.
            /// </summary>
            [TranslateMember]
            internal bool ProvideFilePlusSharePermissions = true;
        }

        [TranslateMember(MissingRead=TranslateMember.OnMissingRead.Preserve)]
        internal StateInTimeType StateInTime = new StateInTimeType();

        /// <summary>
        /// Scope items are stored in GuidId collection mode, with ItemId as the item id field and
        /// ScopeItems as the translate name. CollectorConfig2.BuildManagedItems turns each one into
        /// a managed item.
        /// </summary>
        [TranslateMember(TranslateMember.CollectionsStoreMode.GuidId,
            ItemIdField = "ItemId", TranslateName = "ScopeItems", MissingRead=TranslateMember.OnMissingRead.Preserve)]
        internal System.Collections.ObjectModel.Collection<DsoType> ComputerCollectionItems =
            new System.Collections.ObjectModel.Collection<DsoType>();

        internal class Na80MovedOptionsType
        {
            [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
            internal FSCRLib.ConfServer.AuditedSystemConfig.StateInTimeReportingType StateInTimeReporting =
                new FSCRLib.ConfServer.AuditedSystemConfig.StateInTimeReportingType();

            [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
            internal FSCRLib.ConfServer.FsaConfig FsaConfiguration = new FSCRLib.ConfServer.FsaConfig();
        }

        /// <summary>
        /// Given the translate name "Legacy"; it holds the state-in-time reporting and
        /// FsaConfiguration objects that CollectorConfig2 reads for its tuning properties.
        /// </summary>
        [TranslateMember(TranslateName = "Legacy", MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal Na80MovedOptionsType Na80MovedOptions = new Na80MovedOptionsType();
    }
}

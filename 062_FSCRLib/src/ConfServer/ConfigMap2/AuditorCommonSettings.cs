/*
 * Holds the auditor-wide archive settings and account as TranslateMember fields, with each nested
 * object created on construction.
 */
using FSCRLib.ConfServer.ConfigMap2;

using FSCRLib.ConfServer.DsoMap2;



namespace FSCRLib.ConfServer.ConfigMap2
{
    class AuditorCommonSettings
    {
        internal class AuditArchiveType
        {
            [TranslateMember]
            internal string Path;

            [TranslateMember]
            internal int RetentionPeriodForSessions;

            [TranslateMember]
            internal bool UseCustomAccount;

            /// <summary>
            /// Defaults to 360 and, unlike the other archive fields, is marked Preserve on missing
            /// read.
            /// </summary>
            [TranslateMember(MissingRead=TranslateMember.OnMissingRead.Preserve)]
            internal int RetentionPeriodForAuditedData = 360;
        }

        internal class ShortTermArchiveType
        {
            [TranslateMember]
            internal string Path;
        }
        /// <summary>
        /// CollectorConfig2.ShortTermSavePath reads Path from this object without a null check.
        /// </summary>
        [TranslateMember]
        internal ShortTermArchiveType ShortTermArchive = new ShortTermArchiveType();
        [TranslateMember]
        internal AccountInfoType AccountInfo = new AccountInfoType();
    }
}

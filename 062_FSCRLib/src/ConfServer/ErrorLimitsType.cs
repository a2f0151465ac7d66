/*
 * Three error limits, each starting at 3 and each marked ReadOnly and Preserve on missing read;
 * CollectorConfig2.ErrorLimits exposes this object.
 */
using FSCRLib.ConfServer.ConfigMap2;



namespace FSCRLib.ConfServer
{
    class ErrorLimitsType
    {
        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int IncorrectAudit = 3;

        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int UnnecessaryAudit = 3;

        [TranslateMember(ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int AccessError = 3;
    }
}

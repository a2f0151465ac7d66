/*
 * Holds three integer settings tagged with TranslateMember. Each starts from a field initializer,
 * 16, 4 and 8 in order, so a new instance already carries these values.
 */
namespace FSCRLib.ConfServer
{
    internal class ThreadSettingsType
    {
        [TranslateMember(TranslateMember.CollectionsStoreMode.IntegerId, ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int RemoteSnapshotCollection = 16;

        [TranslateMember(TranslateMember.CollectionsStoreMode.IntegerId, ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int LocalSnapshotCollection = 4;

        [TranslateMember(TranslateMember.CollectionsStoreMode.IntegerId, ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int BatModeDataAnalysis = 8;
    }
}

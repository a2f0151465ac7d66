using PrivaLio.DataBase;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Change kinds the VMware code records that PrivaLio's ChangeType has no member for (it holds
    /// add, remove and modify, which the code uses directly). They are numbered on from ctModify,
    /// below the mailbox actions, until ChangeType carries them itself.
    /// </summary>
    internal static class VmaChangeType
    {
        internal const ChangeType ctReverted = (ChangeType)4;
        internal const ChangeType ctCollectedObject = (ChangeType)5;
        internal const ChangeType MOVED_OBJECT = (ChangeType)6;
        internal const ChangeType RENAMED_OBJECT = (ChangeType)7;
        internal const ChangeType LOGON = (ChangeType)8;
        internal const ChangeType LOGOFF = (ChangeType)9;
        internal const ChangeType FAILED_LOGON = (ChangeType)10;
        internal const ChangeType ChangeTypeRead = (ChangeType)11;
        internal const ChangeType ChangeTypeAttachHW = (ChangeType)12;
        internal const ChangeType ChangeTypeDetachHW = (ChangeType)13;
    }
}

namespace PrivaLio.NOMBA
{
    /// <summary>
    /// Actions on a mailbox by someone other than its owner.
    /// </summary>
    public enum ChangeType
    {
        actFolderOpen,
        actFolderCreated,
        actFolderDeleted,
        actFolderMoveCopy,
        actFolderMoveCopyBetweenMBX,
        actAllFolderContentsDeleted,
        actMessageOpened,
        actMessageCreatedAndSaved,
        actChangedMessageSaved,
        actMessageDeleted,
        actMessageMoveCopy,
        actMessageMoveCopyBetweenMBX,
        actMessageSubmit
    }
}

/*
 * A Windows file server scope item that adds an audit-all-shares switch and a list of UNC path
 * tails.
 */
using FSCRLib.ConfServer.ConfigMap2;

using sessioninterfaces.ComputerCollectionTypes;



namespace FSCRLib.ConfServer.DsoMap2
{
    class WindowsFileServerDsoType : DsoType
    {
        [TranslateMember]
        internal bool AuditAllShares;

        /// <summary>
        /// Stored in Multivalue collection mode and starts as an empty list.
        /// </summary>
        [TranslateMember(
            TranslateMember.CollectionsStoreMode.Multivalue, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal System.Collections.Generic.List<string> UncPathTails =
            new System.Collections.Generic.List<string>();
    }
}

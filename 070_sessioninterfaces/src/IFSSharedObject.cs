namespace sessioninterfaces
{
    public interface IFSSharedObject
    {
        /// <summary>
        /// Both properties hold their values as plain strings, with no format enforced here.
        /// </summary>
        string Modification
        {
            get;
            set;
        }
        string FailedModification
        {
            get;
            set;
        }
    }
}

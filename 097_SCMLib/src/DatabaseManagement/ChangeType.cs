namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// What a change record says happened to its object; the number goes to the audit archive as the
    /// record's action. Lower-case and upper-case names are the older spellings of the same kinds, and
    /// Create and Delete name the kinds Add and Remove (the snapshot comparison makes Add and Delete,
    /// the audit types merge Create, Modify and Delete into them).
    /// </summary>
    public enum ChangeType
    {
        None = 0,
        Add = 1,
        Remove = 2,
        Modify = 3,
        Create = Add,
        Delete = Remove,
        Moved = 6,
        Renamed = 7,
        Added = 8,
        Removed = 9,
        Modified = 10,
        Created = 11,
        Deleted = 12,
        PropertyChanged = 13,
        ChildAdded = 14,
        ChildRemoved = 15,
        Informational = 16,
        Threat = 17,
        Remediation = 18,
        Access = 19,
        Attempt = 20,
        ModifyFailed = 21,
        RowInserted = 22,
        user = 23,
        modify = Modify,
        remove = Remove,
        rename = Renamed,
        MODIFIED = Modified
    }
}

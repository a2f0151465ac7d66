namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// A detail of a change record: a property and its values, as its kind says.
    /// </summary>
    public interface IScDetail
    {
        ScDetailsTypes DetailType { get; }
    }
}

namespace sessioninterfaces
{
    /// <summary>
    /// One computer in a list, with its result status and dump path.
    /// </summary>
    public interface IComputer
    {
        string Name { get; set; }
        string Description { get; set; }
        SessionStatus Status { get; set; }
        string ErrorText { get; set; }
        string PathDump { get; set; }
    }
}

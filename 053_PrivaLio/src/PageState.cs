namespace PrivaLio
{
    /// <summary>
    /// Where a page of a PaginatedList is: in memory, saved out to its file, or read back.
    /// </summary>
    public enum PageState
    {
        None,
        Saved,
        Retrived
    }
}

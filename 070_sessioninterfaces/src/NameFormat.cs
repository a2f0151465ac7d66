namespace sessioninterfaces
{
    /// <summary>
    /// Chooses between a title-case name form and the name as given.
    /// </summary>
    public enum NameFormat
    {
        TitleCase,
        Regular
    }
}

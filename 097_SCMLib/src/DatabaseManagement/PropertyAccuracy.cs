namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// How sure a change record is of who made it and when: taken from the record itself, derived by a
    /// defined method, assumed, or not known.
    /// </summary>
    public enum PropertyAccuracy
    {
        Unknown = 0,
        ABSOLUTE,
        Exact,
        Precise,
        Accurate,
        DefinedMethod,
        Receiving,
        reported,
        Assumed,
        Domain,
        User,
        ABSENT,
        NOT_APPLICABLE
    }
}

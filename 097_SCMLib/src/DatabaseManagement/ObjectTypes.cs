namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// Object types of the change records that the analysed events name.
    /// </summary>
    public static class ObjectTypes
    {
        public const string Application = "Application";
    }
}

namespace SCMLib.StaticReports.DataBase
{
    /// <summary>
    /// Object types, attribute names and tags of the local users and groups records in the
    /// configuration database. Their texts were not shipped, so each holds its own name.
    /// </summary>
    internal static class Constants
    {
        internal static class ObjectAndPropertyTypes
        {
            public const string WinserverGroup = "WinserverGroup";
            public const string WinserverLocalGroup = "WinserverLocalGroup";
            public const string WinserverGlobalMember = "WinserverGlobalMember";
            public const string WinserverGroupIn = "WinserverGroupIn";
            public const string WinserverGroupInGroup = "WinserverGroupInGroup";
            public const string WinserverGroupMember = "WinserverGroupMember";
        }

        internal static class Attributes
        {
            public const string Servername = "Servername";
            public const string Path = "Path";
            public const string ObjectType = "ObjectType";
        }

        internal static class Tags
        {
            public const string Object = "Object";
        }
    }

    /// <summary>
    /// Property names of a group membership record. Their texts were not shipped, so each holds its
    /// own name.
    /// </summary>
    internal static class PropertyTypes
    {
        public const string WinServerGroup = "WinServerGroup";
        public const string WinserverGroupReference = "WinserverGroupReference";
    }
}

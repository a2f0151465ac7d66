/*
 * Holds the node names, attribute names and action values used for UI omit entries, with nested
 * classes grouping the exclude-list and include-list node and switch attribute names.
 */
namespace Ellavan.Spa.Core.Configurations.UIOmitsLoader
{
    internal static class OmitNodeNames
    {
        public static string UIOmitNodeName = "UIOmit";
        public static string ActionAttributeName = "action";
        public static string AccountNameAttributeName = "account_name";

        public static class ExcludeOmitNodeNames
        {
            public static string ExcludeListNodeName = "ExcludeList";
            public static string UseExcludeAttributeName = "UseExclude";
        }

        public static class IncludeOmitNodeNames
        {
            public static string IncludeListNodeName = "IncludeList";
            public static string UseIncludeAttributeName = "UseInclude";
        }

        public static string URLAttributeName = "URL";
        /// <summary>
        /// The all-actions value includes its parentheses; Read and Change are the two specific
        /// actions.
        /// </summary>
        public const string AllAction = "(All)";
        public const string ReadAction = "Read";
        public const string ChangeAction = "Change";
    }
}

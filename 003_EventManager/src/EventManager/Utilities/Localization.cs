namespace EventManager.Utilities
{
    /// <summary>
    /// The scope dialogs' captions. Their resource table was not shipped: each text is its own name.
    /// </summary>
    internal static class Localization
    {
        internal static string OK() { return "OK"; }
        internal static string Cancel() { return "Cancel"; }
        internal static string Browse() { return "Browse"; }
        internal static string Remove() { return "Remove"; }
        internal static string From() { return "From"; }
        internal static string To() { return "To"; }
        internal static string Exceptions() { return "Exceptions"; }
        internal static string ExcludeObject() { return "ExcludeObject"; }
        internal static string ExcludeObjectFromScope() { return "ExcludeObjectFromScope"; }
    }

    internal static class UiStrings
    {
        internal static string AuditedItem { get { return "AuditedItem"; } }
    }
}

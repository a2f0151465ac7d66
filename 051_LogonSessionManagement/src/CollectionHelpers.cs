/// <summary>
/// Returns the first element of a list, or default(T) when it is empty; a null list throws
/// ArgumentNullException.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
internal static class CollectionHelpers {
    internal static T FirstItemOrDefault<T>(System.Collections.Generic.List<T> items) {
        if (items == null) {
            throw new System.ArgumentNullException();
        }
        if (items.Count > 0) {
            return items[0];
        }
        // Empty list: null for reference types.
        return default(T);
    }
}

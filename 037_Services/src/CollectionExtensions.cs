using System.Collections.Generic;
using System.Linq;

internal static class CollectionExtensions
{
    public static bool HasItems<T>(this IEnumerable<T> items) => items != null && items.Any();

    public static bool IsNotEmpty<T>(this T[] items) => items != null && items.Length != 0;

    public static bool AnyNotEmpty<T>(this IEnumerable<T> items) => items != null && items.Any();
}

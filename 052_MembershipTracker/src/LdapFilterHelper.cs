/// <summary>
/// Helpers for LDAP queries: one builds an OR filter by wrapping a formatted clause per value
/// between a resolved opening text and a closing parenthesis, the other reads a typed single value
/// from a search result.
/// </summary>
internal static class LdapFilterHelper {
    public static string BuildOrFilter(string attribute, System.Collections.Generic.IEnumerable<string> values) {
        System.Text.StringBuilder filter = new System.Text.StringBuilder(StringResolver.GetString(1705630211));
        foreach (string value in values) {
            filter.AppendFormat(StringResolver.GetString(1705630218), value, attribute);
        }
        // Appended once after all clauses; with no values the filter is just the opening text and
        // this parenthesis.
        filter.Append(')');
        return filter.ToString();
    }
    public static T GetPropertyValue<T>(System.DirectoryServices.SearchResult result, string propertyName) {
        // A missing attribute yields default(T), for example null for string or 0 for int.
        if (!result.Properties.Contains(propertyName)) {
            return default(T);
        }
        // Only the first value is read; a stored type other than T throws InvalidCastException.
        return (T)result.Properties[propertyName][0];
    }
}

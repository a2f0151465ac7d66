/// <summary>
/// Converts raw bytes to text: each byte is formatted with resolved format strings and appended in
/// order, and a binary security identifier is read from offset 0 into its standard string form.
/// </summary>
internal static class BinaryConverter {
    public static string ToHexString(byte[] bytes) {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        for (int i = 0; i < bytes.Length; i++) {
            builder.AppendFormat(StringResolver.GetString(1705630458), bytes[i].ToString(StringResolver.GetString(1705630439)));
        }
        return builder.ToString();
    }
    public static string ConvertSidToString(byte[] sid) {
        return new System.Security.Principal.SecurityIdentifier(sid, 0).Value;
    }
}

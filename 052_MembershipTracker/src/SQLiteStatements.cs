/// <summary>
/// The statements of the current store, which were not shipped. They are the ones the legacy
/// store (SqliteMembershipStore2) runs for the same reads, so they come through the same hidden
/// strings; only the parameter prefix, which no hidden string holds, is written out.
/// </summary>
internal static class SQLiteStatements
{
	public static readonly string InsertMembership = StringResolver.GetString(1705626086);
	public static readonly string GetMembershipById = StringResolver.GetString(1705625654);
	public static readonly string GetMemberUser = StringResolver.GetString(1705625731);
	public static readonly string GetMemberUsers = StringResolver.GetString(1705626552);
	public static readonly string DeleteInsertedMemberships = StringResolver.GetString(1705626255);
	public static readonly string Vacuum = StringResolver.GetString(1705627095);
	public static readonly string RemoteQueryFormat = StringResolver.GetString(1705627074);
	public const string ParameterPrefix = "@";
}

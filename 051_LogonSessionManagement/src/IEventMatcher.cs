/// <summary>
/// Predicate that tests one logon event and returns true on a match.
/// </summary>
internal interface IEventMatcher
{
	bool Matches(ILogonEvent logonEvent);
}

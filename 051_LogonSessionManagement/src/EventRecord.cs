/// <summary>
/// A logoff-side record kept by the writer: the event data of a logon session's end.
/// </summary>
internal interface EventRecord : ILogonEventData
{
}

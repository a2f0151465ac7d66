/// <summary>
/// Builds a logon event and an event record from one reference-type source.
/// </summary>
internal interface IEventFactory<T0> where T0 : class
{
	ILogonEvent CreateEvent(T0 source);
	EventRecord CreateRecord(T0 source);
}

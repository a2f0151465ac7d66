/*
 * Declares a resolver that maps a record of type T to an EventType.
 */
using LogonSessionManagement.Interfaces;

internal interface IEventTypeResolver<T>
{
    EventType ResolveEventType(T record);
}

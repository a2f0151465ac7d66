/*
 * Adds Release and a Current of type T, which hides the object-returning Current.
 */
using System.Runtime.CompilerServices;

internal interface ITypedCursor<T> : ICursor, IReleasable
{
    [SpecialName]
    new T Current();
}

/*
 * Extends the cursor source with GetEnumerator, which returns a typed cursor.
 */
using System.Runtime.CompilerServices;

internal interface ITypedCursorSource<T> : ICursorSource
{
    ITypedCursor<T> GetEnumerator();
}

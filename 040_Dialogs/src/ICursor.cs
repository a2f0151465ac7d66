/*
 * Declares an untyped cursor that advances, reads its current item and restarts.
 */
using System.Runtime.CompilerServices;

internal interface ICursor
{
    bool MoveNext();

    object Current();

    void Reset();
}

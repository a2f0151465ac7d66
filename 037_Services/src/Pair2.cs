/*
 * Immutable pair of two values with value equality. Two pairs are equal when both parts compare
 * equal under their default comparers, and the hash combines both parts' hashes, so equal pairs
 * hash alike.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

sealed class Pair2<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 first;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 second;

    [DebuggerHidden]
    public Pair2(T0 first, T1 second)
    {
        this.first = first;
        this.second = second;
    }

    public T0 First()
    {
        return this.first;
    }

    public T1 Second()
    {
        return this.second;
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        // The as cast gives null for null and for any other type, including a Pair2 with different
        // type arguments, so those compare unequal.
        Pair2<T0, T1> other = obj as Pair2<T0, T1>;
        return other != null
               && EqualityComparer<T0>.Default.Equals(this.first, other.first)
               && EqualityComparer<T1>.Default.Equals(this.second, other.second);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        return (((-497803812 +
                  EqualityComparer<T0>.Default.GetHashCode(this.first)) *
                 checked((int)(-1521134295))) +
                EqualityComparer<T1>.Default.GetHashCode(this.second));
    }

    [DebuggerHidden]
    public override string ToString()
    {
        // A null part formats as an empty string, so a pair of 1 and null prints "1, ".
        return
            string.Format(null, "{0}, {1}",
                new object[]
                {
                    this.first,
                    this.second
                });
    }
}

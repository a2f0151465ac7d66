/*
 * Holds two values that are fixed at construction and gives the pair value semantics. Equals and
 * GetHashCode compare and hash both members with the default equality comparers, so equal pairs
 * behave as the same dictionary key, and ToString renders the pair as [first, second].
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Container for a pair of values of required types.
/// </summary>
internal sealed class Pair2<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 m_one;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 m_two;

    [DebuggerHidden]
    public Pair2(T0 printOut, T1 value)
    {
        this.m_one = printOut;
        this.m_two = value;
    }

    /// <summary>
    /// Gets first value of the pair.
    /// </summary>
    public T0 GetFirst()
    {
        return this.m_one;
    }

    /// <summary>
    /// Gets second value of the pair.
    /// </summary>
    public T1 GetSecond()
    {
        return this.m_two;
    }

    [DebuggerHidden]
    public override bool Equals( object obj )
    {
        Pair2<T0, T1> one = obj as Pair2<T0, T1>;
        // The class defines no == operator, so this compares references. A null obj, or an object
        // of another type, fails the as cast and the method returns false.
        return this == one || (
            one != null
            && EqualityComparer<T0>.Default.Equals( m_one, one.m_one )
            && EqualityComparer<T1>.Default.Equals( m_two, one.m_two )
        );
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Combines the two member hashes as (C1 + h0) * C2 + h1, which wraps on overflow in the
        // default unchecked context. Equal pairs get equal hashes because Equals and GetHashCode
        // use the same comparers.
        return ( -952430196
                 + EqualityComparer<T0>.Default.GetHashCode( this.m_one ) )
                                     * -1521134295
               + EqualityComparer<T1>.Default.GetHashCode( this.m_two );
    }

    [DebuggerHidden]
    public override string ToString()
    {
        IFormatProvider provider = null;
        string format = "[{0}, {1}]";
        // A null member reaches string.Format as null and prints as empty, so a Pair2<int, string>
        // built from 1 and null gives [1, ].
        string first = this.m_one != null ? this.m_one.ToString() : null;
        string second = this.m_two != null ? this.m_two.ToString() : null;
        return string.Format( provider, format, first, second );
    }
}

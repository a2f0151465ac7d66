/*
 * Defines two immutable generic two-item holders with value equality, usable as dictionary keys.
 * Pair exposes its items as First and Second, and OriginComputerKey exposes them as Origin and
 * Computer. Each compares and hashes its items with the default comparers and prints as "(a, b)".
 * Because each Equals casts to its own exact type, a Pair never equals an OriginComputerKey
 * holding the same items.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Items are set once in the constructor and never change, so a Pair's hash stays stable while it
/// sits in a dictionary.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
[SuppressMessage("ReSharper", "UnusedMember.Global")]
[SuppressMessage("ReSharper", "ArrangeThisQualifier")]
[SuppressMessage("ReSharper", "UnusedType.Global")]
internal sealed class Pair<T0, T1>
{
    #region Tuple

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T0 _item1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T1 _item2;

    [DebuggerHidden]
    public Pair(T0 item1, T1 item2)
    {
        this._item1 = item1;
        this._item2 = item2;
    }

    public T0 First
    {
        get { return this._item1; }
    }

    public T1 Second
    {
        get { return this._item2; }
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        // The class is sealed, so this cast succeeds only for the same closed generic type; null
        // or any other type returns false.
        var tuple = obj as Pair<T0, T1>;
        if (tuple == null)
        {
            return false;
        }
        // Default comparers treat two null items as equal, so (null, 1) equals (null, 1).
        return EqualityComparer<T0>.Default.Equals(this._item1, tuple._item1) &&
               EqualityComparer<T1>.Default.Equals(this._item2, tuple._item2);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Uses the same default comparers as Equals, so equal pairs always get equal hashes; a
        // null item contributes 0.
        return (1849653783 + EqualityComparer<T0>.Default.GetHashCode(this._item1))*-1521134295 +
               EqualityComparer<T1>.Default.GetHashCode(this._item2);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        // string.Format prints a null argument as empty text, so a pair of null and 5 prints as
        // "(, 5)".
        return string.Format(null, "({0}, {1})", new object[]
        {
            this._item1 != null ? this._item1.ToString() : null,
            this._item2 != null ? this._item2.ToString() : null
        });
    }

    #endregion
}

/// <summary>
/// Same behaviour as Pair, with items named Origin and Computer, for keys made of an origin and a
/// computer.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
[SuppressMessage("ReSharper", "UnusedMember.Global")]
[SuppressMessage("ReSharper", "ArrangeThisQualifier")]
[SuppressMessage("ReSharper", "UnusedType.Global")]
internal sealed class OriginComputerKey<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T0 _item1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T1 _item2;

    [DebuggerHidden]
    public OriginComputerKey(T0 item1, T1 item2)
    {
        this._item1 = item1;
        this._item2 = item2;
    }

    public T0 Origin
    {
        get { return this._item1; }
    }

    public T1 Computer
    {
        get { return this._item2; }
    }
    
    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        var tuple = obj as OriginComputerKey<T0, T1>;
        if (tuple == null)
        {
            return false;
        }
        return EqualityComparer<T0>.Default.Equals(this._item1, tuple._item1) &&
               EqualityComparer<T1>.Default.Equals(this._item2, tuple._item2);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Starts from a different seed than Pair, so identical items usually hash differently in
        // the two types.
        return (1343280441 + EqualityComparer<T0>.Default.GetHashCode(this._item1))*-1521134295 +
               EqualityComparer<T1>.Default.GetHashCode(this._item2);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        return string.Format(null, "({0}, {1})", new object[]
        {
            this._item1 != null ? this._item1.ToString() : null,
            this._item2 != null ? this._item2.ToString() : null
        });
    }
}

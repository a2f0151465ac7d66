/*
 * Immutable two-value tuple with value equality: two pairs are equal when both components are
 * equal under their types' default comparers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Pair<T0, T1>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 first;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 second;

	[DebuggerHidden]
	public Pair(T0 item1, T1 item2)
	{
		first = item1;
		second = item2;
	}

	public T0 GetFirst()
	{
		return first;
	}

	public T1 GetSecond()
	{
		return second;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		Pair<T0, T1> pair = obj as Pair<T0, T1>;
		// Reference equality short-circuits; a non-pair or null argument falls through to false.
		if (this == pair)
		{
			return true;
		}
		if (pair != null && EqualityComparer<T0>.Default.Equals(first, pair.first))
		{
			return EqualityComparer<T1>.Default.Equals(second, pair.second);
		}
		return false;
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		// Combines the two component hashes with fixed multipliers, so order matters: swapping the
		// values usually changes the hash.
		return (-808800998 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
	}

	[DebuggerHidden]
	public override string ToString()
	{
		// A null provider uses the current culture; null components are passed as null and format
		// as empty text.
		IFormatProvider provider = null;
		string format = StringResolver.GetString(1705630037);
		object[] args = new object[2]
		{
			(first == null) ? null : first.ToString(),
			(second == null) ? null : second.ToString()
		};
		return string.Format(provider, format, args);
	}
}

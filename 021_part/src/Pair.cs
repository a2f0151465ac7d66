/*
 * Holds an immutable key and value pair with value semantics: two pairs are equal when both parts
 * are equal under their types' default equality comparers, the hash code mixes both parts, and the
 * text form fills a looked-up format string with the two parts' strings.
 */
using System;
using System.Collections.Generic;

internal sealed class Pair<K, V>
{
	[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213", Justification = "N/A")]
	[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051", Justification = "N/A")]
	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly K k;

	[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213", Justification = "N/A")]
	[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051", Justification = "N/A")]
	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly V v;

	[global::System.Diagnostics.DebuggerHidden]
	public Pair(K key, V value)
	{
		this.k = key;
		this.v = value;
	}

	public K GetFirst()
	{
		return this.k;
	}

	public V GetSecond()
	{
		return this.v;
	}

	[global::System.Diagnostics.DebuggerHidden]
	public override bool Equals(object obj)
	{
		// The as cast yields null for null or for any other type, including a Pair with other type
		// arguments, so those compare unequal below.
		Pair<K, V> other = (obj as Pair<K, V>);

		// Casting to object forces a reference comparison, so the same instance returns true at
		// once.
		if ((object)this == (object)other)
		{
			return true;
		}
		else
		{
			return other != null
				&& global::System.Collections.Generic.EqualityComparer<K>.Default.Equals(this.k, other.k)
				&& global::System.Collections.Generic.EqualityComparer<V>.Default.Equals(this.v, other.v);
		}
	}

	[global::System.Diagnostics.DebuggerHidden]
	public override int GetHashCode()
	{
		// Seeds with one constant, then multiplies by another before adding the value's hash, so
		// swapped parts usually hash differently; overflow wraps unless checked arithmetic is
		// enabled.
		global::System.Int32 hash_cl_ = 35590276 + global::System.Collections.Generic.EqualityComparer<K>.Default.GetHashCode(this.k);
		return hash_cl_ * -1521134295 + global::System.Collections.Generic.EqualityComparer<V>.Default.GetHashCode(this.v);
	}

	[global::System.Diagnostics.DebuggerHidden]
	public override string ToString()
	{
		global::System.IFormatProvider formatProvider = null;
		string fmt_gn_ = global::StringLookup.fi(2068679826);
		object[] args_wg_ = new object[2];

		K k_id_ = this.k;
		// A null part becomes a null argument, which String.Format renders as empty text.
		args_wg_[0] = (k_id_ != null) ? k_id_.ToString() : null;

		global::System.Int32 ix_ht_ = 1;
		V v_ia_ = this.v;
		args_wg_[ix_ht_] = (v_ia_ != null) ? v_ia_.ToString() : null;

		return global::System.String.Format(formatProvider, fmt_gn_, args_wg_);
	}
}

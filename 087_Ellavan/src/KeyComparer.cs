/*
 * Compares ChangeKey values by category, name and description, ignoring case under the invariant
 * culture, and by the modified value exactly.
 */
using System;
using System.Collections.Generic;

internal sealed class KeyComparer : EqualityComparer<ChangeKey>
{
	private readonly StringComparer comparer = StringComparer.InvariantCultureIgnoreCase;

	public KeyComparer() { }

	public override bool Equals(ChangeKey x, ChangeKey y)
	{
		// Two nulls are equal, and one null is unequal to anything else.
		if (x == null && y == null) return true;
		if (x == null || y == null) return false;
		if (!this.equality(x.GetCategory(), y.GetCategory())) return false;
		if (x.GetModified() != y.GetModified()) return false;
		if (!this.equality(x.GetName(), y.GetName())) return false;
		if (!this.equality(x.GetDescription(), y.GetDescription())) return false;
		return true;
	}

	public override int GetHashCode(ChangeKey x)
	{
		if (x == null) return 0;
		// Hashes the same four fields with the same comparer that Equals uses, so keys that differ
		// only in letter case get the same hash.
		int code = 0 ^ this.hashCode(x.GetCategory()) ^ x.GetModified().GetHashCode() ^ this.hashCode(x.GetName()) ^ this.hashCode(x.GetDescription());
		return code;
	}

	private int hashCode(string x) { return this.comparer.GetHashCode(x); }

	private bool equality(string x, string y) { return this.comparer.Equals(x, y); }
}

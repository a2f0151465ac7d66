using System;
using System.Collections.Generic;

/// <summary>
/// Two keys match when id, name and owner are equal ignoring case and the dates are equal exactly.
/// </summary>
internal sealed class KeyComparer : EqualityComparer<ChangeKey>
{
	private readonly StringComparer comparer = StringComparer.InvariantCultureIgnoreCase;

	public KeyComparer() { }

	public override bool Equals(ChangeKey x, ChangeKey y)
	{
		if (x == null && y == null) return true;
		if (x == null || y == null) return false;
		if (!this.equality(x.GetId(), y.GetId())) return false;
		if (x.GetDate() != y.GetDate()) return false;
		if (!this.equality(x.GetName(), y.GetName())) return false;
		if (!this.equality(x.GetOwner(), y.GetOwner())) return false;
		return true;
	}

	/// <summary>
	/// Hashes with the same case-insensitive comparer as Equals, so keys differing only in case
	/// land in the same bucket.
	/// </summary>
	public override int GetHashCode(ChangeKey x)
	{
		if (x == null) return 0;
		int code = 0 ^ this.hashCode(x.GetId()) ^ x.GetDate().GetHashCode() ^ this.hashCode(x.GetName()) ^ this.hashCode(x.GetOwner());
		return code;
	}

	private int hashCode(string x) { return this.comparer.GetHashCode(x); }

	private bool equality(string x, string y) { return this.comparer.Equals(x, y); }
}

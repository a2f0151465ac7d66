/*
 * Holds a named set of semicolon-separated entries and reports how two such sets differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class SourceSet
{
	public string name;
	public string sources;
	public HashSet<string> items;
	public bool IsMultiSource;

	public SourceSet(string name, string sources)
	{
		this.name = name;
		this.sources = sources;
		this.items = new HashSet<string>();
		// Empty entries from doubled or trailing semicolons are dropped, and repeated entries
		// collapse into one. Matching is case-sensitive.
		foreach (string login in sources.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
		{
			this.items.Add(login);
		}
	}

	/// <summary>
	/// Example: this set a;b compared with b;c appends a to removed and c to added, returns false,
	/// and sets moreThanOne because one of the sets has two entries.
	/// </summary>
	public bool Compare(SourceSet other, ref string removed, ref string added, out bool moreThanOne)
	{
		string login;
		moreThanOne = this.items.Count > 1 || other.items.Count > 1;
		bool equals = true;
		foreach (String f in this.items)
		{
			login = f;
			if (!other.items.Contains(login))
			{
				removed += login + ";";
				equals = false;
				continue;
			}
			other.items.Add(login);
		}
		foreach (string login2 in other.items)
		{
			if (!this.items.Contains(login2))
			{
				added += login2 + ";";
				equals = false;
			}
		}
		if (removed.Length > 0)
		{
			removed = removed.Remove(removed.Length - 1);
		}
		if (added.Length > 0)
		{
			added = added.Remove(added.Length - 1);
		}
		return equals;
	}
}

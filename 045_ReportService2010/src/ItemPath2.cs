/*
 * Same shape as DirectoryPath but with its own suffix: CreateEncoded takes the file name and
 * strips that suffix, and CreatePlain passes the name through NameResolver.
 */
using System;

internal sealed class ItemPath2 : IItemPath
{
	private readonly string _value;

	private ItemPath2(string value)
	{
		_value = value;
	}

	public static ItemPath2 CreateEncoded(string value)
	{
		if (value == null)
			throw new ArgumentNullException(nameof(value));

		return new ItemPath2(PathHelper.RemoveExtension(PathHelper.GetFileName(value), StringResolver.GetString(-1851571236)));
	}

	public static ItemPath2 CreatePlain(string value)
	{
		if (value == null)
			throw new ArgumentNullException(nameof(value));

		return new ItemPath2(NameResolver.Resolve(value));
	}

	public string Value
	{
		get { return _value; }
	}

	public string FullPath
	{
		// Appends the suffix that CreateEncoded removes, so a name carrying that suffix
		// round-trips.
		get { return Value + StringResolver.GetString(-1851571236); }
	}
}

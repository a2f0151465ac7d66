/*
 * Holds a directory-style name built in one of two ways: from a file path, by keeping the file
 * name with a fixed suffix removed, or from a name passed through NameResolver.
 */
using System;

internal sealed class DirectoryPath : IItemPath
{
	private readonly string _value;

	private DirectoryPath(string value)
	{
		_value = value;
	}

	public static DirectoryPath CreateEncoded(string name)
	{
		if (name == null)
			throw new ArgumentNullException(nameof(name));

		return new DirectoryPath(PathHelper.RemoveExtension(PathHelper.GetFileName(name), StringResolver.GetString(-1851568943)));
	}

	public static DirectoryPath CreatePlain(string name)
	{
		if (name == null)
			throw new ArgumentNullException(nameof(name));

		return new DirectoryPath(NameResolver.Resolve(name));
	}

	public string Value
	{
		get { return _value; }
	}

	public string FullPath
	{
		// Re-appends the suffix that CreateEncoded strips.
		get { return Value + StringResolver.GetString(-1851568943); }
	}
}

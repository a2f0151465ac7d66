/*
 * Base for named entries with an optional description that can be enabled or disabled. Subclasses
 * decide how values and defaults are stored.
 */
using System;
using System.Text.RegularExpressions;

internal abstract class NamedEntry
{
	private static readonly Regex NamePattern = new Regex(StringResolver.GetString(-1851561739));

	private bool _enabled;
	private string _name;
	private string _description;

	public NamedEntry(string name)
	{
		SetName(name);
		// Every entry starts enabled. The description stays null unless the two-argument
		// constructor or SetDescription sets it.
		SetEnabled(true);
	}

	public NamedEntry(string name, string description)
		: this(name)
	{
		SetDescription(description);
	}

	public abstract bool IsValueSet();

	public abstract void SetValue(string value);

	public abstract bool HasDefault();

	public abstract object GetDefaultValue();

	public bool IsEnabled()
	{
		return _enabled;
	}

	public void SetEnabled(bool enabled)
	{
		_enabled = enabled;
	}

	public string Name()
	{
		return _name;
	}

	private void SetName(string name)
	{
		if (name == null)
			throw new ArgumentNullException();
		// The name is checked against the pattern only here, and this private setter is its only
		// one, so the name cannot change after construction.
		if (!NamePattern.IsMatch(name))
			throw new ArgumentException(StringResolver.GetString(-1851561758) + name);

		_name = name;
	}

	public string Description()
	{
		return _description;
	}

	public void SetDescription(string description)
	{
		_description = description;
	}
}

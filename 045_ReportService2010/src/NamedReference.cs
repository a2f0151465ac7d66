/*
 * Pairs a key string with an IItemPath source and exposes both through ICatalogItemAccessor; both
 * values are checked for null on construction.
 */
using System;
using System.CodeDom.Compiler;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

internal class NamedReference : ICatalogItemAccessor
{
	public NamedReference(string key, IItemPath source)
	{
		// A null argument throws ArgumentNullException, so Key() and Source() never return null.
		bool keyMissing = key == null;
		if (keyMissing)
		{
			throw new System.ArgumentNullException(StringResolver.GetString(-1851570510));
		}
		bool sourceMissing = source == null;
		if (sourceMissing)
		{
			throw new System.ArgumentNullException(StringResolver.GetString(-1851570519));
		}
		this.key = key;
		this.source = source;
	}

	private readonly string key;

	private readonly IItemPath source;

	public string Key() => key;

	public IItemPath Source() => source;

	/// <summary>
	/// The item is always enabled and never hidden, whatever its key or source.
	/// </summary>
	public bool IsEnabled
	{
		get
		{
			return true;
		}
	}

	public bool IsHidden
	{
		get
		{
			bool isHidden = false;
			return isHidden;
		}
	}
}

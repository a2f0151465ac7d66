/*
 * Wraps one report-server catalog item so callers can read its path, kind and hidden flag, and can
 * hide it, delete it or read and write its properties. Each change goes through the shared service
 * object, addressed by the item's path. CatalogItemAdapter exposes a CatalogEntry through
 * ICatalogItemAccessor, forwarding every call to it and always reporting a non-root leaf.
 */
using System;
using ReportService2010 = Ellavan.AuditCore.ReportServerTool.ReportService2010;

internal sealed class CatalogItemHandle : CatalogEntry
{
	private readonly ReportService2010.CatalogItem _catalogItem;

	public CatalogItemHandle(ReportService2010.CatalogItem catalogItem, ReportServiceProxy catalogService)
	{
		if (catalogItem == null)
			throw new ArgumentNullException(nameof(catalogItem));
		if (catalogService == null)
			throw new ArgumentNullException(nameof(catalogService));

		_catalogItem = catalogItem;
		Service = catalogService;
		// Kind is parsed once here from the type name, so later changes to the wrapped item's
		// TypeName are not reflected.
		Kind = ItemTypeMapper.ParseItemType(catalogItem.TypeName);
	}

	public string ItemPath => _catalogItem.Path;

	public ItemKind Kind { get; private set; }

	public CatalogContext Service { get; private set; }

	public bool IsHidden
	{
		// Hidden counts only when HiddenSpecified is set, so an item whose flag was never sent
		// reads as not hidden.
		get { return _catalogItem.HiddenSpecified && _catalogItem.Hidden; }
	}

	private void SetHidden(bool value)
	{
		_catalogItem.HiddenSpecified = true;
		_catalogItem.Hidden = value;
	}

	public void HideItem()
	{
		using (new Log.LogScope(StringResolver.GetString(-1851565825), default(Log.LogLevel)))
		{
			Log.LogInfo(StringResolver.GetString(-1851571556) + ItemPath);
			// The server is updated first; if that call throws, SetHidden is skipped and the local
			// flag keeps its old value.
			Service.SetProperty(ItemPath, StringResolver.GetString(-1851565927), StringResolver.GetString(-1851565942));
			SetHidden(true);
		}
	}

	public void DeleteItem()
	{
		Service.DeleteItem(ItemPath);
	}

	public void SetProperty(string name, string value)
	{
		if (name == null)
			throw new ArgumentNullException(nameof(name));
		if (value == null)
			throw new ArgumentNullException(nameof(value));

		Service.SetProperty(ItemPath, name, value);
	}

	public string GetProperty(string name)
	{
		if (name == null)
			throw new ArgumentNullException(nameof(name));

		return Service.GetProperty(ItemPath, name);
	}
}

internal class CatalogItemAdapter : ICatalogItemAccessor
{
	private readonly CatalogEntry _context;

	public CatalogItemAdapter(IItemPath path, CatalogEntry context)
	{
		if (path == null)
			throw new ArgumentNullException(StringResolver.GetString(-1851564245));
		if (context == null)
			throw new ArgumentNullException(StringResolver.GetString(-1851565858));

		_pathReference = path;
		_context = context;
	}

	private readonly IItemPath _pathReference;

	/// <summary>
	/// Path comes from the wrapped entry, not from _pathReference, so the two can differ.
	/// </summary>
	public string Path() => Context().ItemPath;

	public IItemPath PathReference() => _pathReference;

	public bool IsRoot => false;

	public bool IsLeaf => true;

	public ItemKind GetKind()
	{
		return Context().Kind;
	}

	public void Delete()
	{
		Context().DeleteItem();
	}

	protected CatalogEntry Context()
	{
		return _context;
	}

	protected CatalogContext GetService()
	{
		return Context().Service;
	}

	public bool IsHidden()
	{
		return Context().IsHidden;
	}

	public void Hide()
	{
		Context().HideItem();
	}
}

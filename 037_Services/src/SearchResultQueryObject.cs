/*
 * Reads directory property values from a directory search result, preferring the values already
 * loaded in the result. When the result is null or lacks the requested property, it falls back to
 * the base class's property reader against the full directory entry. That entry is fetched from
 * the search result only on first need and then cached for later reads.
 */
using System;
using System.Linq;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Services.API.Queries.Common;

internal sealed class SearchResultQueryObject : DirectoryQueryObject, IQueryObject
{
    public SearchResultQueryObject(string propertyName, System.DirectoryServices.SearchResult item) : base(propertyName, null)
    {
        _propertyName = propertyName;
        _item = item;
    }

    protected override T ReadValue<T>(string associated)
    {
        // A property missing from the search result's loaded names triggers a read through the
        // full directory entry instead.
        if (_item == null || !_item.Properties.PropertyNames.Contains(associated))
        {
            System.DirectoryServices.DirectoryEntry directoryEntry = GetDirectoryEntry();
            return DirectoryQueryObject.ReadProperty<T>(associated, directoryEntry);
        }

        return Convert<T>(_item.Properties[associated]);
    }

    private static T Convert<T>(System.DirectoryServices.ResultPropertyValueCollection property)
    {
        Type type = typeof (T);
        // Array target types receive every value in the collection; any other type receives only
        // the first value, or the default passed to ConvertValue when the collection is empty.
        return type.IsArray ? DirectoryQueryObject.ConvertArray<T>(type, property.OfType<object>().ToArray()) : DirectoryQueryObject.ConvertValue<T>(property.OfType<object>().FirstOrDefault());
    }

    private System.DirectoryServices.DirectoryEntry GetDirectoryEntry()
    {
        // The entry is created once and reused, so repeated fallback reads share a single
        // directory entry object.
        if (_directoryEntry == null)
        {
            _directoryEntry = _item.GetDirectoryEntry();
        }

        return _directoryEntry;
    }

    private readonly string _propertyName;
    private readonly System.DirectoryServices.SearchResult _item;
    private System.DirectoryServices.DirectoryEntry _directoryEntry;
}

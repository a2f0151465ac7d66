/*
 * Wraps a directory search result's property collection for IADProperties. It gives typed
 * single-value and multi-value reads straight from the collection, plus a lazily built dictionary
 * copy of every property.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using MembershipTracker.AD;

internal sealed class ADPropertyBag : IADProperties {
    private readonly System.DirectoryServices.ResultPropertyCollection source;
    private IDictionary<string, List<object>> properties;

    public ADPropertyBag(System.DirectoryServices.ResultPropertyCollection collection) {
        source = collection;
    }

    /// <summary>
    /// Built on first read and cached, so later reads return the same dictionary. The copy holds
    /// each name from PropertyNames with all its values, in the source's order.
    /// </summary>
    public IDictionary<string, List<object>> Properties {
        get {
            string name;
            if (properties == null) {
                properties = new Dictionary<string, List<object>>();
                foreach (string propertyName in source.PropertyNames) {
                    name = propertyName;
                    List<object> values = null;
                    if (!properties.TryGetValue(name, out values)) {
                        values = new List<object>();
                        properties[name] = values;
                    }

                    foreach (var value in source[name]) {
                        values.Add(value);
                    }
                }
            }

            return properties;
        }
    }

    /// <summary>
    /// A missing name yields default(T), e.g. null for string or 0 for int. A present name is cast
    /// from its first value, which throws if the stored type differs from T.
    /// </summary>
    public T GetPropertyFirstValue<T>(string name) {
        if (!source.Contains(name)) {
            T value;
            value = default(T);
            return value;
        }

        return (T)source[name][0];
    }

    /// <summary>
    /// A missing name gives an empty array. Otherwise Cast is deferred, so a wrong T only throws
    /// when the caller enumerates.
    /// </summary>
    public IEnumerable<T> GetPropertyValues<T>(string name) {
        if (!source.Contains(name)) {
            IEnumerable<T> empty = new T[0];
            return empty;
        }

        return source[name].Cast<T>();
    }
}

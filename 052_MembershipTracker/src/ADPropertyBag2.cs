/*
 * Adapts a DirectoryServices PropertyCollection to IADProperties. Callers can read every property
 * as a dictionary of value lists, built on first use. They can also make typed reads of one
 * property, which fall back to a default or an empty result when the name is absent.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using MembershipTracker.AD;

sealed class ADPropertyBag2 : IADProperties
{
    readonly PropertyCollection _properties;
    /// <summary>
    /// Filled on the first read of Properties and then reused, so it is a snapshot of copied value
    /// lists and is not rebuilt afterwards.
    /// </summary>
    IDictionary<string, List<object>> _extensionsProperties;

    public ADPropertyBag2(PropertyCollection properties)
    {
        _properties = properties;
    }

    public IDictionary<string, List<object>> Properties
    {
        get
        {
            if (_extensionsProperties == null)
            {
                _extensionsProperties = new Dictionary<string, List<object>>();
                foreach (string name in _properties.PropertyNames)
                {
                    _extensionsProperties[name] = _properties[name].Cast<object>().ToList();
                }
            }
            return _extensionsProperties;
        }
    }

    /// <summary>
    /// Returns default(T) (null or zero) when the property is missing. Otherwise it casts the first
    /// value, which throws if the stored type is not T.
    /// </summary>
    public T GetPropertyFirstValue<T>(string propertyName)
    {
        if (!_properties.Contains(propertyName))
            return default(T);
        return (T) _properties[propertyName][0];
    }

    /// <summary>
    /// A missing property yields an empty array. Otherwise the Cast is lazy, so a type mismatch
    /// surfaces only when the sequence is enumerated.
    /// </summary>
    public IEnumerable<T> GetPropertyValues<T>(string propertyName)
    {
        if (!_properties.Contains(propertyName))
            return new T[0];
        return _properties[propertyName].Cast<T>();
    }
}

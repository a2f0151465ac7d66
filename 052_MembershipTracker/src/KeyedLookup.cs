/*
 * Pairs items of one kind with items of another by a string key, draining the left items as
 * matches are found. The constructor indexes the left items by keySelector, ignoring case. Each
 * Apply records the converter's description, hands it only the still-unmatched left items, and
 * moves every match into the right-hand map.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

/// <summary>
/// </summary>
/// <typeparam name="T0"></typeparam>
/// <typeparam name="T1"></typeparam>
internal class KeyedLookup<T0, T1> : IMappingResult<T0, T1>
{
    public KeyedLookup(IEnumerable<T0> domain, Func<T0, string> keySelector, Func<T1, string> getKey)
    {
        this.keySelector = keySelector;
        this.valueSelector = getKey;

        // ToDictionary throws if two left items have keys that are equal or differ only in case.
        primaryEntries = domain.ToDictionary(keySelector, StringComparer.InvariantCultureIgnoreCase);
        secondaryEntries = new Dictionary<string, T1>(StringComparer.InvariantCultureIgnoreCase);
    }

    public void Apply(IConverter<T0, T1> configuration)
    {
        sourceNames.Add(configuration.GetDescription());

        IEnumerable<T1> trackers = configuration.Convert(GetLeftValues());
        FilterDomain(trackers);
    }

    public IEnumerable<string> GetKeys()
    {
        return sourceNames;
    }

    public IEnumerable<T0> GetLeftValues()
    {
        return primaryEntries.Values;
    }

    public IEnumerable<T1> GetRightValues()
    {
        return secondaryEntries.Values;
    }

    protected readonly IDictionary<string, T0> primaryEntries;
    protected readonly IDictionary<string, T1> secondaryEntries;

    protected readonly Func<T1, string> valueSelector;
    protected readonly Func<T0, string> keySelector;

    protected readonly List<string> sourceNames = new List<string>();

    private void FilterDomain(IEnumerable<T1> src)
    {
        foreach (T1 config in src)
        {
            string key = valueSelector(config);
            // Removing the matched left entry means a later item with the same key finds nothing,
            // so the first match wins. For outputs A and B both keyed "x", only A is kept.
            if (primaryEntries.ContainsKey(key))
            {
                secondaryEntries[key] = config;
                primaryEntries.Remove(key);
            }
        }
    }
}

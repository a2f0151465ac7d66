/*
 * Maps a Guid to a pair of strings, with one entry built in the constructor from
 * ResourceStrings.Lookup results. Both getters return null for a Guid that is not in the map,
 * rather than throwing.
 */
using System;
using System.Collections.Generic;

sealed class GuidStringMap
{
    Dictionary<Guid, StringPair> map;

    public GuidStringMap()
    {
        Initialize();
    }

    public string GetFirstValue(Guid id)
    {
        StringPair pair;
        if (!map.TryGetValue(id, out pair))
        {
            return null;
        }

        return pair.GetFirst();
    }

    public string GetSecondValue(Guid id)
    {
        StringPair pair;
        if (!map.TryGetValue(id, out pair))
        {
            return null;
        }

        return pair.GetSecond();
    }

    private void Initialize()
    {
        map = new Dictionary<Guid, StringPair>();
        // Dictionary.Add throws on a duplicate key, so any added entry needs its own Guid. The
        // Guid constructor throws if the looked-up text is not in a valid Guid format.
        map.Add(
            new Guid(ResourceStrings.Lookup(1475272650)),
            new StringPair(
                ResourceStrings.Lookup(1475273641),
                ResourceStrings.Lookup(1475273547)));
    }

    /// <summary>
    /// Immutable holder for the two strings stored per Guid.
    /// </summary>
    private sealed class StringPair
    {
        readonly string first;
        readonly string second;

        public StringPair(string first, string second)
        {
            this.first = first;
            this.second = second;
        }

        public string GetFirst()
        {
            return first;
        }

        public string GetSecond()
        {
            return second;
        }
    }
}

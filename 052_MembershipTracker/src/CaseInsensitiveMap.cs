/*
 * Maps directory source names to their domain paths, ignoring case in lookups. The map is built
 * once from the sources passed to the constructor, and Get returns null for an unknown name.
 */
using System;
using System.Collections.Generic;

internal sealed class CaseInsensitiveMap
{
    private Dictionary<string, string> _domainMergeMap;

    public CaseInsensitiveMap(IEnumerable<IDirectorySource> mergedDomains)
    {
        PopulateDomainMergeMap(mergedDomains);
    }

    private void PopulateDomainMergeMap(IEnumerable<IDirectorySource> mergedDomains) {
        _domainMergeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var domain in mergedDomains) {
            // A later source whose name differs only in case overwrites the earlier path.
            _domainMergeMap[domain.GetName()] = domain.GetDomainPath();
        }
    }

    public string Get(string name)
    {
        if (_domainMergeMap.ContainsKey(name))
            return _domainMergeMap[name];

        return null;
    }
}

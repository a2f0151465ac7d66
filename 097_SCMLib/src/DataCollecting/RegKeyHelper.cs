/*
 * Builds two lists of registry key paths to read for an audit: regular keys, from categories whose
 * flags the requested audit type includes, and special keys, from categories that only the
 * all-settings audit type includes. Registry path masks from each category are sorted into one of
 * two comparer-based sets. The regular set may gain extra recursive paths. Both sets are then
 * pruned of paths already covered by a recursive key, using the path comparison helpers below.
 */
using SCMLib.EventAnalysis.Rules;
using SCMLib.TaskInfo.Version3;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.DataCollecting
{
  internal class RegKeyHelper
  {
    public static (ICollection<RegistryKeyPathInfo> regularReadKeys, ICollection<RegistryKeyPathInfo> specialReadKeys) CollectRegistryKeys(
      AuditType auditType,
      AuditSet auditSet,
      IEnumerable<string> skipSubKeyWmiCallKeyPaths)
    {
      IEqualityComparer<RegistryKeyPathInfo> pathInfoEqualityComparer = (IEqualityComparer<RegistryKeyPathInfo>) new RegistryKeyPathInfoEqualityComparer();
      // Both sets share one comparer, so an equal path added twice is stored once.
      ICollection<RegistryKeyPathInfo> collection1 = (ICollection<RegistryKeyPathInfo>) new HashSet<RegistryKeyPathInfo>(pathInfoEqualityComparer);
      ICollection<RegistryKeyPathInfo> collection2 = (ICollection<RegistryKeyPathInfo>) new HashSet<RegistryKeyPathInfo>(pathInfoEqualityComparer);
      foreach (AuditSet.Category category in auditSet.Categories)
      {
        foreach (ObjectMask mask in category.masks)
        {
          if (mask is RegistryPathMask registryPathMask)
          {
            RegistryKeyPathInfo regPathInfo = new RegistryKeyPathInfo(registryPathMask.KeyPath, registryPathMask.Recursive);
            // A category counts as regular when the requested audit type includes its flags.
            // Otherwise it counts as special when the all-settings type includes them. Masks in
            // other categories are ignored.
            if (auditType.Flags.Contains<ReportFlags>(category.flags))
              collection1.Add(regPathInfo);
            else if (AuditType.AllSettings.Flags.Contains<ReportFlags>(category.flags))
              collection2.Add(regPathInfo);
          }
        }
      }
      // The given paths are added as recursive keys only when the audit type includes general
      // registry reporting.
      if ((bool) (auditType & (AuditType) ReportFlags.RegistryGeneral))
      {
        foreach (string str in skipSubKeyWmiCallKeyPaths)
          collection1.Add(new RegistryKeyPathInfo(str, true));
      }
      collection1 = RegKeyHelper.RemoveNestedPaths(collection1);
      // Special keys equal to a regular key are dropped before pruning, so no equal path lands in
      // both lists.
      collection2 = RegKeyHelper.RemoveNestedPaths((IEnumerable<RegistryKeyPathInfo>) ((IEnumerable<RegistryKeyPathInfo>) collection2).Where<RegistryKeyPathInfo>((Func<RegistryKeyPathInfo, bool>) (key => !collection1.Contains(key, pathInfoEqualityComparer))));
      return ((ICollection<RegistryKeyPathInfo>) ((IEnumerable<RegistryKeyPathInfo>) collection1).ToList<RegistryKeyPathInfo>(), (ICollection<RegistryKeyPathInfo>) ((IEnumerable<RegistryKeyPathInfo>) collection2).ToList<RegistryKeyPathInfo>());
    }

    /// <summary>
    /// For each recursive key, scans the other keys in the same hive and removes from a copy the
    /// first one found that lies under it or equals it. At most one key is removed per recursive
    /// key. Throws on null input.
    /// </summary>
    public static ICollection<RegistryKeyPathInfo> RemoveNestedPaths(
      IEnumerable<RegistryKeyPathInfo> keyPathInfos)
    {
      if (keyPathInfos == null)
        throw new ArgumentNullException(nameof (keyPathInfos));
      // Removals go to this copy, while the loops enumerate the untouched input.
      List<RegistryKeyPathInfo> keys = new List<RegistryKeyPathInfo>(keyPathInfos);
      foreach (RegistryKeyPathInfo recursiveKey in ((IEnumerable<RegistryKeyPathInfo>) keyPathInfos).Where<RegistryKeyPathInfo>((Func<RegistryKeyPathInfo, bool>) (key => key.Recursive)))
      {
        RegistryKeyPathInfo mainKey = recursiveKey;
        foreach (RegistryKeyPathInfo keyToCheck in ((IEnumerable<RegistryKeyPathInfo>) keyPathInfos).Where<RegistryKeyPathInfo>((Func<RegistryKeyPathInfo, bool>) (key => (object) key != (object) mainKey && key.Hive == mainKey.Hive)))
        {
          // Strict mode means the recursive key's own path does not count as nested; the equality
          // check below handles that case.
          if (RegKeyHelper.CheckDereferencedPathNesting(mainKey.KeySubPath, keyToCheck.KeySubPath, true))
          {
            keys.Remove(keyToCheck);
            break;
          }
          if (RegKeyHelper.CheckDereferencedPathEquality(mainKey.KeySubPath, keyToCheck.KeySubPath))
          {
            keys.Remove(keyToCheck);
            break;
          }
        }
      }
      return (ICollection<RegistryKeyPathInfo>) keys;
    }

    public static bool CheckDereferencedPathNesting(string upperPath, string path, bool @strict)
    {
      // Uses backslash, the registry path delimiter.
      return RegKeyHelper.CheckDereferencedPathNesting(upperPath, path, '\\', @strict);
    }

    public static bool CheckDereferencedPathNesting(
      string upperPath,
      string path,
      char delimiter,
      bool @strict)
    {
      // A null or empty path on either side is never nested.
      if (string.IsNullOrEmpty(upperPath) || string.IsNullOrEmpty(path))
        return false;
      upperPath = Funcs.RemoveTrailingSlash(upperPath, delimiter);
      path = Funcs.RemoveTrailingSlash(path);
      // Example: upper "SOFTWARE\A" and path "SOFTWARE\A\B" give true, because the character after
      // the 10-character prefix is the delimiter. "SOFTWARE\AB" gives false. Equal paths give true
      // only when not strict. Comparison ignores case.
      if (path.StartsWith(upperPath, StringComparison.OrdinalIgnoreCase) && (!@strict && string.Equals(upperPath, path, StringComparison.OrdinalIgnoreCase) || path.Length > upperPath.Length && (int) path[upperPath.Length] == (int) delimiter))
        return true;
      return false;
    }

    public static bool CheckDereferencedPathEquality(string upperPath, string path)
    {
      // Only null gives false here; two empty strings compare equal.
      if (upperPath == null || path == null)
        return false;
      upperPath = Funcs.RemoveTrailingSlash(upperPath);
      path = Funcs.RemoveTrailingSlash(path);
      return StringComparer.OrdinalIgnoreCase.Equals(upperPath, path);
    }
  }
}

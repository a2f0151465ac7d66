/*
 * Supplies equality for parsed registry paths in hashed collections. Two entries match when hive,
 * recursion flag and sub-path agree, and the sub-path check is handed to a string comparer that
 * defers equality to RegKeyHelper.
 */
using System.Collections.Generic;
using Ellavan.WSA.Common;

namespace SCMLib.DataCollecting
{
    internal class RegistryKeyPathInfoEqualityComparer : IEqualityComparer<RegistryKeyPathInfo>
    {
        public bool Equals(RegistryKeyPathInfo x, RegistryKeyPathInfo y)
        {
            if (x.Hive == y.Hive && _pathComparer.Equals(x.KeySubPath, y.KeySubPath))
            {
                return x.Recursive == y.Recursive;
            }

            return false;
        }

        public int GetHashCode(RegistryKeyPathInfo obj)
        {
            bool recursive = obj.Recursive;
            // For hashing to work, any two sub-paths the helper calls equal must hash alike, so
            // case is ignored and trailing backslashes are trimmed: "Soft\" and "soft" share a
            // bucket.
            return obj.Hive.GetHashCode() ^ _pathComparer.GetHashCode(obj.KeySubPath) ^ recursive.GetHashCode(); 
        }

        /// <summary>
        /// One comparer instance, built once in the static constructor, is shared by all instances.
        /// </summary>
        static readonly RegistryPathEqualityComparer _pathComparer;

        static RegistryKeyPathInfoEqualityComparer()
        {
            _pathComparer = new RegistryPathEqualityComparer();
        }
    }

    internal class RegistryPathEqualityComparer: IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            bool certainEquality = RegKeyHelper.CheckDereferencedPathEquality(x, y);
            return certainEquality;
        }

        public int GetHashCode(string obj)
        {
            return
                System.StringComparer.OrdinalIgnoreCase.GetHashCode(obj.TrimEnd('\\'));
        }
    }
}

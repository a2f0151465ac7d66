/*
 * Compares plain path strings ordinally, ignoring case, by handing both equality and hashing to
 * StringComparer.OrdinalIgnoreCase.
 */
using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.Events
{
    internal class ByPathString : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return StringComparer.OrdinalIgnoreCase.Equals(x, y);
        }

        public int GetHashCode(string obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
        }
    }
}

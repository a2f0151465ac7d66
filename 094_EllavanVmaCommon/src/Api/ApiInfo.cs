/*
 * Holds a directory string together with a Version and gives the pair value equality, so two
 * instances match when both fields match. The hash code and both operators follow the same rule,
 * which makes instances usable as dictionary keys or in sets while neither field changes.
 */
using System;

namespace Ellavan.Vma.Common.Api
{
    public class ApiInfo : IEquatable<ApiInfo>
    {
        public string Directory { get; set; }
        public Version Version { get; set; }

        public override string ToString()
        {
            return string.Format("iubdd2", Version, Directory);
        }
        
        #region Equality members

        public bool Equals(ApiInfo other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // string.Equals is ordinal and case-sensitive, and both the static string and object
            // Equals count two nulls as equal.
            return (string.Equals(Directory, other.Directory) && Equals(Version, other.Version));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // This override requires the exact runtime type, so a derived instance never equals a
            // base one through it.
            if (obj.GetType() != GetType())
                return false;
            return Equals((ApiInfo) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply by 397 wrap on overflow, and a null field adds 0,
                // matching Equals treating two nulls as equal.
                return ((Directory != null ? Directory.GetHashCode() : 0) * 397) ^ (Version != null ? Version.GetHashCode() : 0);
            }
        }

        public static bool operator ==(ApiInfo left, ApiInfo right)
        {
            // When either side is null, the static Equals returns true only if both sides are
            // null.
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return Equals(left, right);
            return left.Equals(right);
        }

        public static bool operator !=(ApiInfo left, ApiInfo right)
        {
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return !Equals(left, right);
            return !left.Equals(right);
        }
        #endregion
    }
}

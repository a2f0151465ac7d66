/*
 * Exposes a directory object's attributes as a name-to-value-list map, with typed accessors for
 * the first value or for all values.
 */
using System.Collections.Generic;
using System.DirectoryServices;

namespace MembershipTracker.AD
{
    public interface IADProperties
    {
        IDictionary<string, List<object>> Properties { get; } 

        T GetPropertyFirstValue<T>(string propertyName);

        IEnumerable<T> GetPropertyValues<T>(string propertyName);
    }
}

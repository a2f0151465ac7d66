/*
 * Returns the val of the first property named propName, or null when properties is null or none
 * matches.
 */
using System.Collections.Generic;
using System.Linq;
using VimApi;

namespace Ellavan.Vma.Common
{
    public static class VMApiExtensions
    {
        public static object GetValueOrDefault(this IEnumerable<DynamicProperty> properties, string propName)
        {
            return properties?.FirstOrDefault(i => i.name == propName)?.val;
        }
    }
}

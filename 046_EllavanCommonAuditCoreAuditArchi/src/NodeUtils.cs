using System;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive
{
    public static class NodeUtils
    {
        /// <summary>
        /// Null skips the attribute entirely; an empty string is still written.
        /// </summary>
        internal static void SetAttributeIfNotNull(IACNode node, string name, string value)
        {
            if (value != null)
            {
                node.SetAttribute(name, value);
            }
        }

        internal static void SetAttributeIfNotNull(IACNode node, string name, string[] value)
        {
            if (value != null)
            {
                node.SetAttribute(name, value);
            }
        }

        /// <summary>
        /// Only values greater than 1 are written, so 0 and 1 are both omitted; for example a count
        /// of 1 leaves no attribute.
        /// </summary>
        internal static void SetAttributeIfNotNull(IACNode node, string name, int value)
        {
            if (value > 1)
            {
                node.SetAttribute(name, value);
            }
        }

        /// <summary>
        /// Gets a reference string for the source GUID.
        /// Shared node has to store this reference in order to fetch shared data for an activity record.
        /// </summary>
        /// <param name="source">GUID</param>
        /// <returns>GUID string</returns>
        public static string GetSharedNodeReference(Guid source)
        {
            // The format string fixes the reference text, so every producer and reader of SNID
            // must use this method to match.
            return source.ToString(u.ct(230207767));
        }

        /// <summary>
        /// Generates unique name
        /// </summary>
        /// <returns>Unique name</returns>
        public static string GetUniqueNodeName()
        {
            // Default GUID format; a new name on each call.
            return Guid.NewGuid().ToString();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// Paths and typed reads and writes over configuration store nodes. A read with required set
    /// throws when the attribute is missing; without it the given default comes back.
    /// </summary>
    public static class NodeExtensions
    {
        public static string BuildPath(params string[] parts)
        {
            return string.Join("/", parts);
        }

        public static string BuildPath(this IEnumerable<string> parts)
        {
            return string.Join("/", parts);
        }

        /// <summary>
        /// Called on a node that was looked up and not found (null): throws the store's not-found
        /// error.
        /// </summary>
        public static void Validate(this IACNode node)
        {
            if (node == null)
                throw new Hrx(HRes.E_NOT_FOUND.Value);
        }

        public static bool GetAttributeBool(this IACNode node, string name, bool required, bool defaultValue)
        {
            return required ? node.GetAttributeBool(name) : node.GetAttributeBool(name, defaultValue);
        }

        public static int GetAttributeInt32(this IACNode node, string name, bool required, int defaultValue)
        {
            return required ? node.GetAttributeInt32(name) : node.GetAttributeInt32(name, defaultValue);
        }

        public static uint GetAttributeUInt32(this IACNode node, string name, bool required, uint defaultValue)
        {
            return required ? node.GetAttributeUInt32(name) : node.GetAttributeUInt32(name, defaultValue);
        }

        public static long GetAttributeInt64(this IACNode node, string name, bool required, long defaultValue)
        {
            return required ? node.GetAttributeInt64(name) : node.GetAttributeInt64(name, defaultValue);
        }

        public static string GetAttributeString(this IACNode node, string name, bool required, string defaultValue)
        {
            return required ? node.GetAttributeString(name) : node.GetAttributeString(name, defaultValue);
        }

        /// <summary>
        /// A time span is kept as its invariant text ("1.02:03:04").
        /// </summary>
        public static TimeSpan GetAttributeTimeSpan(this IACNode node, string name, bool required, TimeSpan defaultValue)
        {
            string value = node.GetAttributeString(name, required, null);
            return value == null ? defaultValue : TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An enum is kept as its member name.
        /// </summary>
        public static void SerializeEnum<T>(this IACNode node, string name, T value) where T : struct
        {
            node.SetAttribute(name, value.ToString());
        }

        public static T DeserializeEnum<T>(this IACNode node, string name) where T : struct
        {
            return (T)Enum.Parse(typeof(T), node.GetAttributeString(name));
        }

        public static T DeserializeEnum<T>(this IACNode node, string name, T defaultValue) where T : struct
        {
            string value = node.GetAttributeString(name, null);
            return value == null ? defaultValue : (T)Enum.Parse(typeof(T), value);
        }

        public static void SerializeEnumAsUInt64<T>(this IACNode node, string name, T value) where T : struct
        {
            node.SetAttribute(name, Convert.ToUInt64(value, CultureInfo.InvariantCulture));
        }

        public static T DeserializeEnumAsUInt64<T>(this IACNode node, string name) where T : struct
        {
            return (T)Enum.ToObject(typeof(T), node.GetAttributeUInt64(name));
        }

        /// <summary>
        /// Writes the items as child nodes named by their keys: item nodes (isItemNode) whose key
        /// is gone are removed, the others are written again or added.
        /// </summary>
        public static void Serialize<T>(this IACNode node, IDictionary<Guid, T> items, Action<IACNode, T> serializer, Func<IACNode, bool> isItemNode)
        {
            foreach (IACNode child in node.GetChildrenDict().Values)
            {
                using (child)
                {
                    Guid key;
                    if (isItemNode(child) && !(Guid.TryParse(child.Name, out key) && items.ContainsKey(key)))
                        node.RemoveChild(child);
                }
            }

            foreach (KeyValuePair<Guid, T> item in items)
            {
                string name = item.Key.ToString();
                using (IACNode child = node.CheckChildByName(name) ?? node.AddChild(name))
                {
                    serializer(child, item.Value);
                }
            }
        }

        /// <summary>
        /// Reads each child named by a Guid into items under that key, replacing what the key held.
        /// </summary>
        public static void Deserialize<T>(this IACNode node, IDictionary<Guid, T> items, Func<IACNode, T> deserializer)
        {
            foreach (IACNode child in node.GetChildrenDict().Values)
            {
                using (child)
                {
                    Guid key;
                    if (Guid.TryParse(child.Name, out key))
                        items[key] = deserializer(child);
                }
            }
        }

        /// <summary>
        /// The child name, then each name of path below it; a missing node throws, or is added
        /// when createIfNotExists is set.
        /// </summary>
        public static IACNode GetChildByName(this IACNode node, string name, IEnumerable<string> path, bool createIfNotExists)
        {
            IACNode result = GetChild(node, name, createIfNotExists);
            foreach (string part in path)
            {
                using (IACNode parent = result)
                {
                    result = GetChild(parent, part, createIfNotExists);
                }
            }
            return result;
        }

        /// <summary>
        /// As GetChildByName, but gives null where a node of the path is missing.
        /// </summary>
        public static IACNode FindChildByName(this IACNode node, string name, IEnumerable<string> path)
        {
            IACNode result = node.CheckChildByName(name);
            foreach (string part in path)
            {
                if (result == null)
                    break;
                using (IACNode parent = result)
                {
                    result = parent.CheckChildByName(part);
                }
            }
            return result;
        }

        private static IACNode GetChild(IACNode node, string name, bool createIfNotExists)
        {
            return createIfNotExists ? (node.CheckChildByName(name) ?? node.AddChild(name)) : node.GetChildByName(name);
        }
    }
}

/*
 * Builds an indented, multi-line text dump of an object's public instance properties using
 * reflection. A property whose declared type has an entry in the formatter table prints as "name:
 * value"; an enumerable property prints an indexed header per item followed by that item's own
 * properties; any other property prints a header and recurses into its value one level deeper.
 * Indentation is three spaces per level, null values print as None, and an enumerable with no
 * items prints as Empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;

namespace SCMLib.StateInTime.Library.Common.Helper
{
    public static class ReflectionLogger
    {
        /// <summary>
        /// Looked up by exact declared property type, so types not listed here, such as long, enums
        /// or int?, take the recursive path instead of being printed as values. Booleans print as
        /// Enabled/Disabled and SecureString contents are masked.
        /// </summary>
        private static readonly IDictionary<Type, Func<object, string>> Formatters = new Dictionary<Type, Func<object, string>>
        {
            {typeof (int), value => value.ToString()},
            {typeof (bool), value => ((bool) value) ? "Enabled" : "Disabled"},
            {typeof (string), value => (string) value},
            {typeof (Guid), value => value.ToString()},
            {typeof (TimeSpan), value => value.ToString()},
            {typeof (SecureString), value => "[Encrypted String]"}
            //extend if needed
        };

        /// <summary>
        /// objectType, not the runtime type of obj, decides which properties are listed at the top
        /// level.
        /// </summary>
        public static string GetObjectPublicPropertiesDescription<T>(T obj, Type objectType)
        {
            var result = new StringBuilder();
            AppendObjectDescription(obj, objectType, result, 0);
            return result.ToString();
        }

        private static void AppendObjectDescription(object obj, Type objectType, StringBuilder builder, int level)
        {
            if (obj == null)
            {
                AppendLine("None", builder, level);
                return;
            }

            var properties = objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
            foreach (var p in properties)
                AppendPropertyDescription(p, obj, builder, level);
        }

        private static void AppendPropertyDescription<T>(PropertyInfo property, T obj, StringBuilder builder, int level)
        {
            // Checked before the enumerable branch so a string prints as text rather than
            // character by character.
            if (Formatters.ContainsKey(property.PropertyType))
            {
                var o = property.GetValue(obj, null);
                var s = o != null
                    ? Formatters[property.PropertyType].Invoke(o)
                    : "None";
                AppendNameValue(property.Name, s, builder, level);
                return;
            }

            if (property.PropertyType.GetInterfaces().Contains(typeof(IEnumerable)))
            {
                var o = (IEnumerable)property.GetValue(obj, null);
                if (o == null)
                {
                    AppendNameValue(property.Name, "None", builder, level);
                    return;
                }

                // Starts at -1 so that after the loop it holds the last index; still -1 means no
                // items. With two items the headers read Name[0]: and Name[1]:.
                int t = -1;
                foreach (var item in o)
                {
                    t++;
                    AppendIndexedHeader(property.Name, t, builder, level);
                    // Items are described by their runtime type; a null item falls back to object
                    // and prints None.
                    AppendObjectDescription(item, item != null ? item.GetType() : typeof(object), builder, level + 1);
                }
                if (t == -1)
                {
                    AppendNameValue(property.Name, "Empty", builder, level);
                    return;
                }
            }
            else
            {
                AppendHeader(property.Name, builder, level);
                // Nested objects use the property's declared type, so members that exist only on a
                // derived runtime type are not listed.
                AppendObjectDescription(property.GetValue(obj, null), property.PropertyType, builder, level + 1);
            }
        }

        private static void AppendLine(string text, StringBuilder builder, int level)
        {
            builder.AppendLine(GetIndent(level) + text);
        }

        private static void AppendHeader(string name, StringBuilder builder, int level)
        {
            builder.AppendLine(GetIndent(level) + name + ":");
        }

        private static void AppendIndexedHeader(string name, int index, StringBuilder builder, int level)
        {
            builder.AppendLine(string.Format("{0}{1}[{2}]:", GetIndent(level), name, index));
        }

        private static void AppendNameValue(string name, string value, StringBuilder builder, int level)
        {
            builder.AppendLine(GetIndent(level) + name + ": " + value);
        }

        private static string GetIndent(int level)
        {
            const int blank = ' ';
            // Level 2 gives 6 spaces.
            return new string(Enumerable.Repeat((char)blank, level * 3).ToArray());
        }
    }
}

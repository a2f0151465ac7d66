/*
 * Produces an indented text dump of an object for logging, one line per property. The walk starts
 * from the given type, reads each public instance property and dispatches on its declared type:
 * known scalar types print inline, enums print their name, collections print one entry per item
 * and anything else prints a header and recurses one level deeper. Properties marked with the
 * nested attributes are skipped or shown as "***".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;

namespace Ellavan.Spa.Common
{
    public static class ReflectionLogger
    {
        public class MaskValueAttribute : Attribute
        {
        }

        public class SkipPropertyAttribute : Attribute
        {
        }

        /// <summary>
        /// objectType, not the runtime type of obj, decides which properties are listed, so passing
        /// a base type hides properties added by subclasses.
        /// </summary>
        public static string GetObjectPublicPropertiesDescription<T>(T obj, Type objectType)
        {
            var stringBuilder = new StringBuilder();
            AddObjectPublicPropertiesWithValues(obj, objectType, stringBuilder, 0);
            return stringBuilder.ToString();
        }

        private static void AddObjectPublicPropertiesWithValues(object obj, Type type, StringBuilder stringBuilder, int indentation)
        {
            if (obj == null)
            {
                AppendText("null", stringBuilder, indentation);
                return;
            }

            foreach (var pi in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty))
            {
                var propType = pi.PropertyType;
                // A property typed as the class being walked is skipped, which stops endless
                // recursion through a self-reference such as a parent link of the same type.
                if (propType == type)
                {
                    continue;
                }

                if (pi.GetCustomAttributes(typeof(SkipPropertyAttribute), inherit: false).Any())
                {
                    continue;
                }

                var propName = pi.Name;

                // The getter runs before the mask check, so masked properties are still read, just
                // not printed.
                var value = pi.GetValue(obj, null);

                if (pi.GetCustomAttributes(typeof(MaskValueAttribute), inherit: false).Any())
                {
                    AddPropertyWithValue(propName, "***", propType, stringBuilder, indentation);
                    continue;
                }

                AddPropertyWithValue(propName, value, propType, stringBuilder, indentation);
            }
        }

        private static void AddPropertyWithValue(string name, object value, Type type, StringBuilder stringBuilder, int indentation)
        {
            // The map is checked before the IEnumerable branch, which keeps a string printing as
            // text rather than one line per character.
            if (typeToGetStringValueMap.ContainsKey(type))
            {
                var propValue = value != null
                    ? typeToGetStringValueMap[type].Invoke(value)
                    : "null";
                AppendPropertyValue(name, propValue, stringBuilder, indentation);
            }
            else if (type.IsEnum)
            {
                AppendPropertyValue(name, value.ToString(), stringBuilder, indentation);
            }
            else if (type.GetInterfaces().Contains(typeof(IEnumerable)))
            {
                var enumerable = (IEnumerable) value;
                if (enumerable == null)
                {
                    AppendPropertyValue(name, "null", stringBuilder, indentation);
                    return;
                }

                // Starting at -1 lets index serve as a count, and a value still at -1 after the
                // loop means the collection was empty and prints as "Tags: empty". Items go one
                // level deeper under indexed names, so Tags = {"a","b"} at level 0 gives "
                // Tags[0]: a" and "   Tags[1]: b", with no header line for Tags itself.
                var index = -1;
                foreach (var item in enumerable)
                {
                    index++;
                    // Each item is dispatched on its runtime type, whereas properties use their
                    // declared type.
                    AddPropertyWithValue(GetPropertyNameWithIndexString(name, index), item, item.GetType(), stringBuilder, indentation + 1);
                }

                if (index == -1)
                {
                    AppendPropertyValue(name, "empty", stringBuilder, indentation);
                }
            }
            else
            {
                // A nested object gets a "Name:" header with its properties one level deeper; a
                // null value shows as "null" under the header.
                AppendProperty(name, stringBuilder, indentation);
                AddObjectPublicPropertiesWithValues(value, type, stringBuilder, indentation + 1);
            }
        }

        private static void AppendText(string text, StringBuilder stringBuilder, int indentation)
        {
            stringBuilder.AppendLine(GetIndentationString(indentation) + text);
        }

        private static void AppendProperty(string propertyName, StringBuilder stringBuilder, int indentation)
        {
            stringBuilder.AppendLine(GetIndentationString(indentation) + propertyName + ":");
        }

        private static void AppendIndexedProperty(string propertyName, int index, StringBuilder stringBuilder, int indentation)
        {
            stringBuilder.AppendLine(string.Format("{0}{1}({2}):", GetIndentationString(indentation), propertyName, index));
        }

        private static void AppendPropertyValue(string propertyName, string propertyValue, StringBuilder stringBuilder, int indentation)
        {
            stringBuilder.AppendLine(GetIndentationString(indentation) + propertyName + ": " + propertyValue);
        }

        private static string GetPropertyNameWithIndexString(string propertyName, int index)
        {
            return string.Format("{0}[{1}]", propertyName, index);
        }

        private static string GetIndentationString(int indentation)
        {
            // Each level is three spaces, so level 2 gives six spaces.
            return new string(Enumerable.Repeat(' ', indentation*3).ToArray());
        }

        /// <summary>
        /// Values of these exact types print inline; the match is on the exact Type, so other types
        /// such as long or decimal go to the later branches. A SecureString always prints as "***",
        /// never as its content.
        /// </summary>
        private static readonly IDictionary<Type, Func<object, string>> typeToGetStringValueMap =
            new Dictionary<Type, Func<object, string>>
                {
                    {typeof (int), o => o.ToString()},
                    {typeof (float), o => o.ToString()},
                    {typeof (char), o => o.ToString()},
                    {typeof (uint), o => o.ToString()},
                    {typeof (bool), o => (bool) o ? "True" : "False"},
                    {typeof (string), o => (string) o},
                    {typeof (Guid), o => o.ToString()},
                    {typeof (TimeSpan), o => o.ToString()},
                    {typeof (SecureString), o => "***"},
                    {typeof (DateTime), o => o.ToString()},
                    {typeof (Double), o => o.ToString()},
                };
    }
}

/*
 * Compares two objects structurally: they are equal by Object.Equals, or else they share a runtime
 * type and every public non-indexed instance property matches. Property values are compared by a
 * type table, enums by Equals, enumerables element by element in order, and anything else by
 * recursing into its public properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;

namespace Ellavan.Spa.Common
{
	public class ReflectionEqualityComparer
	{
		/// <summary>
		/// These types are compared by their own Equals. SecureString values always count as equal,
		/// so their contents never affect the result.
		/// </summary>
		private static readonly Dictionary<Type, Func<object, object, bool>> typeToEqualsMap = new Dictionary<Type, Func<object, object, bool>>()
		{
			{ typeof(int), (o1, o2) => o1.Equals(o2) },
			{ typeof(char), (o1, o2) => o1.Equals(o2) },
			{ typeof(UInt32), (o1, o2) => o1.Equals(o2) },
			{ typeof(bool), (o1, o2) => o1.Equals(o2) },
			{ typeof(string), (o1, o2) => o1.Equals(o2) },
			{ typeof(Guid), (o1, o2) => o1.Equals(o2) },
			{ typeof(TimeSpan), (o1, o2) => o1.Equals(o2) },
			{ typeof(SecureString), (o1, o2) => true }
		};

		public static bool GetEqualsCheckingPublicProperties(object instance1, object instance2)
		{
			if (Equals(instance1, instance2))
			{
				return true;
			}
			// Reached when the two are unequal and at least one is null, or both are non-null but
			// unequal by Equals.
			if (instance1 == null || instance2 == null)
			{
				return false;
			}

			Type type1 = instance1.GetType();
			Type type2 = instance2.GetType();

			if (type1 != type2)
			{
				return false;
			}
			foreach (var property in type1.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty))
			{
				if (property.GetIndexParameters().Length == 0)
				{
					object value1 = property.GetValue(instance1, null);
					object value2 = property.GetValue(instance2, null);
					if (!CheckPropetyEquals(value1, value2))
					{
						return false;
					}
				}
			}
			return true;
		}

		private static bool CheckPropetyEquals(object value1, object value2)
		{
			if (value1 == null || value2 == null)
			{
				return value1 == value2;
			}

			Type type1 = value1.GetType();
			Type type2 = value2.GetType();

			if (type1 != type2)
			{
				return false;
			}

			// Checked before the IEnumerable branch, so a string is compared as a whole rather
			// than char by char.
			if (typeToEqualsMap.ContainsKey(type1))
			{
				return typeToEqualsMap[type1](value1, value2);
			}
			if (type1.IsEnum)
			{
				return value1.Equals(value2);
			}

			if (type1.GetInterfaces().Contains(typeof(IEnumerable)))
			{
				IEnumerable enumerable1 = (IEnumerable)value1;
				IEnumerable enumerable2 = (IEnumerable)value2;
				var enumerator1 = enumerable1.GetEnumerator();
				var enumerator2 = enumerable2.GetEnumerator();
				bool hasNext1, hasNext2;
				// The non-short-circuit & advances both enumerators on every pass, so a length
				// mismatch leaves exactly one flag true. For example, [1,2] against [1] ends with
				// hasNext1 true and returns false.
				while ((hasNext1 = enumerator1.MoveNext()) & (hasNext2 = enumerator2.MoveNext()))
				{
					if (!CheckPropetyEquals(enumerator1.Current, enumerator2.Current))
					{
						return false;
					}
				}
				return !hasNext1 && !hasNext2;
			}

			// Any other type, including nested objects, recurses, and the recursion tries Equals
			// first.
			return GetEqualsCheckingPublicProperties(value1, value2);
		}
	}
}

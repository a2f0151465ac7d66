/*
 * Static extension helpers for sequences: running an action per item, copying into a HashSet or
 * another collection, disposing items while iterating, wrapping an enumerator, hashing nested
 * contents, comparing sequences with a delegate, and repeating copies of a value. The methods keep
 * no state. Those built with yield return run lazily, so their argument checks and work happen
 * only once the result is enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.Spa.Common
{
	public static partial class EnumerableExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			foreach (var item in source)
			{
				action(item);
			}
		}

		public static void ForEachIsNotNull<T>(IEnumerable<T> source, Action<T> action)
		{
			// A null source is treated as empty and nothing runs, while a null action still
			// throws.
			if (source == null) return;
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			foreach (var item in source)
			{
				action(item);
			}
		}

		public static HashSet<T> ConvertToHashSet<T>(this IEnumerable<T> source)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			return new HashSet<T>(source);
		}

		/// <summary>
		/// Each item is disposed as soon as the consumer advances past it or stops enumerating, so
		/// an item must not be kept and used after moving on.
		/// </summary>
		public static IEnumerable<T> AsSafeEnumerable<T>(this IEnumerable<T> items)
			where T : IDisposable
		{
			foreach (var item in items)
			{
				using (item)
				{
					yield return item;
				}
			}
		}

		public static IEnumerable<T> ToEnumerable<T>(this IEnumerator<T> enumerator)
		{
			if (enumerator == null)
				throw new ArgumentNullException("items");

			while (enumerator.MoveNext())
				yield return enumerator.Current;
		}

		public static int GetHashCodeForAllElements(this IEnumerable source)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			int hash = 19;

			// Nested sequences are hashed recursively, and a string counts as one, so its
			// characters are combined rather than its own hash code; for ints {1, 2} this gives
			// 19*31+1 = 590, then 590*31+2 = 18292.
			foreach (var item in source)
			{
				var nestedElements = item as IEnumerable;
				if (nestedElements != null)
					hash = hash * 31 + GetHashCodeForAllElements(nestedElements);
				else
					hash = hash * 31 + item.GetHashCode();
			}

			return hash;
		}

		public static void AddRangeWithSafeCast<TResult, T>(this ICollection<TResult> source, IEnumerable<T> collection) where T : TResult
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (collection == null)
				throw new ArgumentNullException("collection");
			foreach (var obj in collection)
			{
				source.Add(obj);
			}
		}

		public static bool SequenceEqual<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second, Func<TSource, TSource, bool> comparer)
		{
			if (first == null)
			{
				throw new ArgumentNullException("first");
			}
			if (second == null)
			{
				throw new ArgumentNullException("second");
			}
			if (comparer == null)
			{
				throw new ArgumentNullException("comparer");
			}
			using (var e1 = first.GetEnumerator())
			using (var e2 = second.GetEnumerator())
			{
				while (e1.MoveNext())
				{
					if (!(e2.MoveNext() && comparer(e1.Current, e2.Current)))
					{
						return false;
					}
				}

				// First ran out before second, as with {1, 2} against {1, 2, 3}, so the lengths
				// differ.
				if (e2.MoveNext())
				{
					return false;
				}
			}
			return true;
		}

		public static IEnumerable<TResult> Repeat<TResult>(TResult element, int count, Func<TResult, TResult> copyStrategy)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			if (copyStrategy == null)
			{
				throw new ArgumentNullException("copyStrategy");
			}
			for (var i = 0; i < count; i++)
			{
				yield return copyStrategy(element);
			}
		}
	}
}

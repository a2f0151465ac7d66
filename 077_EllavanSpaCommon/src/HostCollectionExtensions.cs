using System;
using System.Collections.Generic;
using System.Linq;

// Collection helpers the SPA host (001) calls, beside 091's EnumerableExtensions and
// DictionaryExtensions that this assembly builds.

namespace Ellavan.Spa.Common
{
    public static partial class EnumerableExtensions
    {
        /// <summary>
        /// The distinct elements of all the sequences.
        /// </summary>
        public static IEnumerable<T> Union<T>(IEnumerable<IEnumerable<T>> sources)
        {
            return sources.SelectMany(x => x).Distinct();
        }

        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            foreach (KeyValuePair<TKey, TValue> item in items)
            {
                target.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// The value as a sequence of one.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }

        public static void Dispose<T>(this IEnumerable<T> source, bool throwOnFirstException) where T : IDisposable
        {
            Utils.Dispose(source, throwOnFirstException);
        }
    }

    public static partial class DictionaryExtensions
    {
        /// <summary>
        /// Removes the entries whose keys match.
        /// </summary>
        public static void RemoveWhere<TKey, TValue>(this IDictionary<TKey, TValue> source, Func<TKey, bool> predicate)
        {
            foreach (TKey key in source.Keys.Where(predicate).ToList())
            {
                source.Remove(key);
            }
        }
    }

    public static partial class ExceptionHelper
    {
        /// <summary>
        /// Runs every action; the exceptions of the given type they throw are collected and
        /// thrown together (as an AggregateException with the message) after the last one.
        /// </summary>
        public static void ExecuteWithCollectAllException<TException>(IEnumerable<Action> actions, string message) where TException : Exception
        {
            var errors = new List<Exception>();
            foreach (Action action in actions)
            {
                try
                {
                    action();
                }
                catch (TException ex)
                {
                    errors.Add(ex);
                }
            }
            if (errors.Count != 0)
            {
                throw new AggregateException(message, errors);
            }
        }
    }
}

namespace Ellavan.Spa.Common.Collections
{
    public static class ReferenceCountWrapperExtensions
    {
        /// <summary>
        /// Releases each wrapper's reference.
        /// </summary>
        public static void ReleaseAll<T>(IEnumerable<ReferenceCountWrapper<T>> wrappers) where T : class, IDisposable
        {
            foreach (ReferenceCountWrapper<T> wrapper in wrappers)
            {
                wrapper.Release();
            }
        }
    }
}

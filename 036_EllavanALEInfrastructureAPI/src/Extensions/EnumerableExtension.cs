/*
 * LINQ-style helpers for sequences: eager iteration, index lookup, cancellation checks, skipping
 * exceptions during enumeration, deduplication by time, and emptiness and string-match tests on
 * non-generic enumerables.
 */
namespace Ellavan.ALE.Infrastructure.API.Extensions
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using Ellavan.ALE.Infrastructure.API.Helpers;

  public static class EnumerableExtension
  {
    public static void ForEach<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
    {
      foreach (var item in source)
      {
        action(item);
      }
    }

    /// <summary>
    /// Walks the sequence up to the index. First throws InvalidOperationException when the index is
    /// at or past the end.
    /// </summary>
    public static TSource GetByIndex<TSource>(this IEnumerable<TSource> source, int index)
    {
      return source.Skip(index).First();
    }

    public static IEnumerable<T> WithCancellation<T>(this IEnumerable<T> source, CancellationToken token)
    {
      foreach (var item in source)
      {
        // The token is checked before each yield, so cancellation is seen only when the consumer
        // asks for the next item.
        token.ThrowIfCancellationRequested();
        yield return item;
      }
    }

    public static IEnumerable<TItem> CatchException<TItem, TException>(this IEnumerable<TItem> source, Action<TException> action)
      where TException : Exception
    {
      using (var enumerator = source.GetEnumerator())
      {
        var hasNext = true;
        while (hasNext)
        {
          try
          {
            // Only MoveNext is guarded. A caught exception goes to the action, and the loop calls
            // MoveNext again, so whether more items follow depends on the source enumerator.
            hasNext = enumerator.MoveNext();
          }
          catch (TException exc)
          {
            action(exc);
            continue;
          }

          if (hasNext)
          {
            yield return enumerator.Current;
          }
        }
      }
    }

    public static IEnumerable<TItem> DistinctByTime<TItem>(this IEnumerable<TItem> source, Func<TItem, DateTime> getTimeFunc)
    {
      // The key is the time with its sub-second part dropped, so 10:00:05.9 becomes 10:00:05. The
      // result is materialised into a list at once.
      return source.Distinct(new RelatedComparer<TItem, DateTime>(item => GetTrimedTime(getTimeFunc(item)))).ToList();
    }

    private static DateTime GetTrimedTime(DateTime t)
    {
      return new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second, t.Kind);
    }

    public static bool IsEmpty(this System.Collections.IEnumerable source)
    {
      foreach (var item in source)
      {
        return false;
      }

      return true;
    }

    public static bool Contains(this System.Collections.IEnumerable source, string value)
    {
      foreach (var item in source)
      {
        if (item.ToString().Equals(value))
        {
          return true;
        }
      }

      return false;
    }
  }
}

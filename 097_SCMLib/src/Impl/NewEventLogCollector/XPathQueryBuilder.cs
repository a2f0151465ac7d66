/*
 * Builds an XPath filter for Windows event log queries that selects security auditing events
 * inside a time window and with any of the given event IDs. The ID terms are grouped into lists of
 * seven and joined with "or", repeating until one expression remains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Principal;

namespace SCMLib.Impl.NewEventLogCollector
{
    public static class XPathQueryBuilder
    {
        public const string DefaultQuery = "*";
        public static string BuildQuery(EventFilter filter) {
            return BuildQuery(filter.Events, filter.FromTimeBorder, filter.ToTimeBorder);
        }

        public static string BuildQuery(IEnumerable<int> eventIds, DateTime FromTimeBorder,DateTime ToTimeBorder) {
            // Both bounds are inclusive and are formatted as given, without time zone conversion,
            // to millisecond precision.
            var timeCheck = $"@SystemTime<='{ToTimeBorder.ToString("yyyy-MM-ddTHH:mm:ss.fff")}' and @SystemTime>='{FromTimeBorder.ToString("yyyy-MM-ddTHH:mm:ss.fff")}'";

            var idsQueries = eventIds.Select(x => $"EventID={x}").ToList();

            // Example: 10 IDs give chunks of 7 and 3, which become two strings and then one joined
            // string. At least one ID is needed, since idsQueries[0] is read in every case.
            while (idsQueries.Count() > 1) {
                idsQueries = CreateListChunks(idsQueries, 7).Select(x => String.Join(" or ", x)).ToList();
            }

            return $"*[System[Provider[@Name='Microsoft-Windows-Security-Auditing'] and {timeCheck} and ({idsQueries[0]})]]";
        }

        private static IEnumerable<List<T>> CreateListChunks<T>(IEnumerable<T> self, int size) {
            var list = new List<T>(size);
            foreach (var item in self) {
                
                list.Add(item);

                if (list.Count == size) {
                    yield return list;
                    // A new list starts after each full chunk so yielded lists are not changed
                    // later.
                    list = new List<T>(size);
                }
            }
            if (list.Any()) {
                yield return list;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;
using SCMLib.Streams.Util.Filters;

namespace SCMLib.EventAnalysis.Filters
{
    /// <summary>
    /// This filter combines details of duplicated events into one event. Original event details
    /// or events with identical details are kept. Duplicated events are considered as correspond
    /// to one change on SC side split into several events. 
    /// </summary>
    internal partial class DetailCombiner : FilterWithHashedBuffer<ScEvent>
	{
		public DetailCombiner(int bufferSize, IEqualityComparer<ScEvent> comparer)
			: base(bufferSize, comparer)
		{
		}

		// Buffer based core of the filter
		private sealed partial class CombiningCore : FilterCore
		{
			public CombiningCore(int bufferSize, IEqualityComparer<ScEvent> comparer)
				: base(bufferSize, comparer)
			{
			}

            public override void Put(ScEvent item)
            {
                // Buffer merging assumes at most one subject per event.
                if (item.WhoData.Count > 1)
                {
                    throw new ArgumentException();
                }
                if (Buffer.Contains(item))
                {
                    // The buffered event absorbs the new one's details; the new event itself is
                    // not passed on.
                    DetailCombiner.CombineDetails(Buffer.Get(item), item);
                }
                else
                {
                    Buffer.Push(item, item);
                }
            }
        }

		// Factory for filter core
        protected override FilterCore CreateFilterCore()
        {
            return new CombiningCore(BufferSize, Comparer);
        }

		internal static void CombineDetails(ScEvent thisEvent, ScEvent otherEvent)
        {
            List<IScDetail> details = new List<IScDetail>();
            details.AddRange(thisEvent.Details);
            details.AddRange(otherEvent.Details);
            // Existing details are read into the list before the clear, so none are lost.
            thisEvent.Details.Clear();
            foreach (var d in CombineDetails(thisEvent.ObjectType, details))
            {
                thisEvent.Details.Add(d);
            }
        }

		/// <summary>
		/// Combines details with the same property name.
		/// Values of modified properties are joined; for matching object types
		/// the later detail replaces the earlier one.
		/// </summary>
		/// <param name="objectType"></param>
		/// <param name="details"></param>
		internal static ICollection<IScDetail> CombineDetails(string objectType, IEnumerable<IScDetail> details)
        {
            // Keys are matched by property name, so the first detail with a name stands for every
            // later one.
            var dict = new Dictionary<IScDetail, IScDetail>(new Comparers.PropertiesNameComparer());
            var result = new List<IScDetail>();
            foreach (var d in details)
            {
                if (dict.ContainsKey(d))
                {
                    if (d.DetailType == ScDetailsTypes.PropertyModify)
                    {
                        // Assumes PropertyModify details are PropertyMultipleChange; any other
                        // class throws InvalidCastException.
                        var newDet = (PropertyMultipleChange)d;
                        var oldDet = (PropertyMultipleChange)dict[d];

                        // Values are joined in arrival order, earlier first, and the merged values
                        // stay on the first detail.
                        oldDet.NewValue = JoinMultiValues(oldDet.NewValue, newDet.NewValue);
                        oldDet.OldValue = JoinMultiValues(oldDet.OldValue, newDet.OldValue);
                    }
                    else if (objectType.StartsWith("File"))
                    {
                        // Priority to object name from event with change
                        result.Remove(dict[d]);
                        result.Add(d);
                    }
                }
                else
                {
                    dict.Add(d, d);
                    result.Add(d);
                }
            }
            return result;
        }

        /// <summary>
        /// Nulls are skipped; all-null input gives null. For example, ("a", null, "b") gives "a",
        /// then DetailSeparator, then "b".
        /// </summary>
        static string JoinMultiValues(params string[] values)
        {
            string result = null;
            foreach (var v in values)
            {
                if (v != null)
                {
                    if (result == null)
                    {
                        result = string.Empty;
                    }
                    else
                    {
                        result += Constants.DetailSeparator;
                    }
                    result += v;
                }
            }
            return result;
        }
    }
}

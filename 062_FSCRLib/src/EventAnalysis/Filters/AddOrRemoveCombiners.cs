/*
 * Merges repeated Add or Remove events on one object into the event buffered first.
 * AddOrRemoveComparer defines what counts as repeated. Both cores take the union of the old and
 * new event's details, keyed by name through FscPropByNameComparer. AddOrRemoveCombiner adds each
 * new who entry that WhoWhenComparer does not already find in the stored event.
 * AddOrRemoveCombiner2 appends all new entries, but skips them when the new event's Who is
 * NotApplicable and the stored event has any who data. In both, real who data replaces a stored
 * event whose only entry is NotApplicable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util;
using FSCRLib.Properties;

namespace FSCRLib.EventAnalysis.Filters
{
	public class AddOrRemoveCombiner : Streams.Util.Filters.FilterWithHashedBuffer<FsEvent>
	{
        protected override Streams.Util.Filters.FilterWithHashedBuffer<FsEvent, FsEvent>.FilterCore CreateFilterCore()
		{
			return new Core(BufferSize, Comparer);
		}

        private class Core : Streams.Util.Filters.FilterWithHashedBuffer<FsEvent, FsEvent>.FilterCore
        {
            /// <summary>
            /// Reused across calls and cleared at the start of each merge.
            /// </summary>
            private HashSet20<FsDetail> detailSet = new HashSet20<FsDetail>(new FscPropByNameComparer());

            public Core(int bufferSize, IEqualityComparer<FsEvent> comparer)
                : base(bufferSize, comparer)
            {

            }

            public override void Put(FsEvent ev)
            {
                if (ev == null)
                {
                    throw new ArgumentNullException(CommonResources.NullParameter);
                }

                if (Buffer.Contains(ev))
                {
                    FsEvent ev2 = Buffer.Get(ev);
                    // Stored details go in first, then the new ones, so one detail per name
                    // survives the rebuild below.
                    detailSet.Clear();
                    foreach (FsDetail det in ev2.Details)
                    {
                        detailSet.Put(det);
                    }
                    foreach (FsDetail det in ev.Details)
                    {
                        detailSet.Put(det);
                    }
                    ev2.Details.Clear();
                    foreach (FsDetail det in detailSet.Keys)
                    {
                        ev2.Details.Add(det);
                    }

                    // Built fresh for each merge and seeded with the stored entries, so only
                    // entries not already present are added.
                    HashSet20<WhoData> whoSet = new HashSet20<WhoData>(new WhoWhenComparer(1000 * 1000 * 10));

                    whoSet.Put(ev2.WhoData);
                    foreach (WhoData data in ev.WhoData)
                    {
                        // NotApplicable entries are dropped once the stored event has any who
                        // data.
                        if ((data.Who == TechnicalResources.NotApplicable && ev2.WhoData.Count > 0))
                        {
                            continue;
                        }
                        // Once a real entry arrives, a lone NotApplicable placeholder is cleared;
                        // after that the count is no longer 1, so the clearing happens at most
                        // once.
                        if (ev2.WhoData.Count == 1 && ev2.Who == TechnicalResources.NotApplicable)
                        {
                            ev2.WhoData.Clear();
                            whoSet.Clear();
                        }
                        if (!whoSet.Contains(data))
                        {
                            ev2.WhoData.Add(data);
                            whoSet.Put(data);
                        }
                    }
                }
                else
                {
                    Buffer.Push(ev, ev);
                }
            }
        }
	}


	public class AddOrRemoveCombiner2 : Streams.Util.Filters.FilterWithHashedBuffer<FsEvent>
	{
		protected override Streams.Util.Filters.FilterWithHashedBuffer<FsEvent, FsEvent>.FilterCore CreateFilterCore()
		{
			return new Core(BufferSize, Comparer);
		}

        private class Core : Streams.Util.Filters.FilterWithHashedBuffer<FsEvent, FsEvent>.FilterCore
		{
            private HashSet20<FsDetail> detailSet = new HashSet20<FsDetail>(new FscPropByNameComparer());

            public Core(int bufferSize, IEqualityComparer<FsEvent> comparer)
				: base(bufferSize, comparer)
			{
                
			}

			public override void Put(FsEvent ev)
			{
				if (ev == null)
				{
					throw new ArgumentNullException(CommonResources.NullParameter);
				}

				if (Buffer.Contains(ev))
				{
					FsEvent ev2 = Buffer.Get(ev);
                    detailSet.Clear();
					foreach (FsDetail det in ev2.Details)
					{
                        detailSet.Put(det);
					}
					foreach (FsDetail det in ev.Details)
					{
                        detailSet.Put(det);
					}
					ev2.Details.Clear();
					foreach (FsDetail det in detailSet.Keys)
					{
						ev2.Details.Add(det);
					}

					// Details are already merged at this point; only the who data is skipped.
					if (ev.Who == TechnicalResources.NotApplicable && ev2.WhoData.Count > 0)
					{
                        return;
					}
					// The check that the new event has entries keeps the placeholder from being
					// cleared with nothing to replace it.
					if (ev2.WhoData.Count == 1 && ev2.Who == TechnicalResources.NotApplicable && ev.WhoData.Count != 0)
					{
						ev2.WhoData.Clear();
					}
					// No duplicate check here, so the same user can be listed more than once.
					foreach (WhoData data in ev.WhoData)
					{
						ev2.WhoData.Add(data);
					}
				}
				else
				{
					Buffer.Push(ev, ev);
				}
			}
		}
	}

	internal class AddOrRemoveComparer : IEqualityComparer<FsEvent>
	{
		#region IEqualityComparer<FsEvent> Members

		public bool Equals(FsEvent x, FsEvent y)
		{
			if ((x == null) || (y == null))
			{
				return false;
			}
			if (object.ReferenceEquals(x, y))
			{
				return true;
			}
			try
			{
				// Only Add and Remove events, judged by x, can match. Beyond that they must have
				// the same change type, the same object type compared exactly, and the same path
				// ignoring case.
				if ((x.ChangeType != ChangeType.Add && x.ChangeType != ChangeType.Remove) || x.ChangeType != y.ChangeType || 
					!string.Equals(x.ObjectType, y.ObjectType, StringComparison.Ordinal) ||
					!string.Equals(x.ObjectPath, y.ObjectPath, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		public int GetHashCode(FsEvent obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException(CommonResources.NullParameter);
			}

			// The hash uses the same three fields as Equals, with null strings hashed as empty.
			return
				 ((int)obj.ChangeType) ^
				 StringComparer.Ordinal.GetHashCode(obj.ObjectType ?? string.Empty) ^
				 StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ObjectPath ?? string.Empty);
		}

		#endregion
	}

}

/*
 * Defines an identity for file-system events: the same change type and the same object path,
 * compared ignoring case. It also merges duplicates through a hashed buffer.
 * AccessEventsCombiner's Core works with the comparer its base supplies. It pushes an event with a
 * new key into the buffer. For a repeated key it only appends the new event's WhoData entries to
 * the event already stored, and the new event is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis.Filters
{
	internal class AccessComparer : IEqualityComparer<FsEvent>
	{
		#region IEqualityComparer<FsEvent> Members

		public bool Equals(FsEvent x, FsEvent y)
		{
			// Null never matches anything, not even another null.
			if ((x == null) || (y == null))
			{
				return false;
			}

			try
			{
				if (x.ChangeType != y.ChangeType || !String.Equals(x.ObjectPath, y.ObjectPath, StringComparison.OrdinalIgnoreCase))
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
				throw new ArgumentNullException(FSCRLib.CommonResources.NullParameter);
			}

			// The hash uses the same fields as Equals, and a null path hashes like an empty one.
			return
				((int)obj.ChangeType) ^
				StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ObjectPath ?? string.Empty);
		}

		#endregion
	}

	internal class AccessEventsCombiner : Streams.Util.Filters.FilterWithHashedBuffer<FsEvent>
	{
		protected override Streams.Util.Filters.FilterWithHashedBuffer<FsEvent, FsEvent>.FilterCore CreateFilterCore()
		{
			return new Core(BufferSize, Comparer);
		}

		private class Core : Streams.Util.Filters.FilterWithHashedBuffer<FsEvent, FsEvent>.FilterCore
		{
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
					FsEvent prevEvent = Buffer.Get(ev);

					foreach (WhoData who in ev.WhoData)
					{
						prevEvent.WhoData.Add(who);
					}
				}
				else
				{
					Buffer.Push(ev, ev);
				}
			}
		}
	}
}

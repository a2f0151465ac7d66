/*
 * Keeps only the first event of each duplicate group, judged by the comparer the base supplies.
 * Unlike the combiners, it merges nothing from later duplicates into the stored event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis.Filters
{
	internal class AccessEventsFilter : Streams.Util.Filters.FilterWithHashedBuffer<FsEvent>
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
				if (Buffer.Contains(ev))
				{
					return;
				}
				else
				{
					Buffer.Push(ev, ev);
				}
			}
		}
	}
}

/*
 * Drops repeated access records: a record is buffered only when no equal one is already there, so
 * the first one wins.
 */
using System;
using FSCRLib.DatabaseManagement;
using FSCRLib.EventAnalysis.Streams;
using FSCRLib.tagTraceFunctions;

namespace FSCRLib.EventAnalysis.ReportFilters
{
	public class AccessEventsFilter : FilterWithHashedBuffer<FSAccessElem>
	{
		protected override void Put(FSAccessElem fsae)
		{
			if (!base.Buffer.Contains(fsae))
			{
				base.Buffer.Push(fsae, fsae);
			}
		}
	}
}

/*
 * Merges duplicate access records: the first record seen stays in the buffer, and the change times
 * of each later record equal to it are copied into its table, with a later value replacing one
 * under the same key.
 */
using System;
using System.Collections;
using FSCRLib.DatabaseManagement;
using FSCRLib.EventAnalysis.Streams;

namespace FSCRLib.EventAnalysis.ReportFilters
{
	public class AccessEventsCombiner : FilterWithHashedBuffer<FSAccessElem>
	{
		protected override void Put(FSAccessElem fsae)
		{
			if (base.Buffer.Contains(fsae))
			{
				FSAccessElem fsaccessElem = base.Buffer.Get(fsae);
				foreach (DictionaryEntry dictionaryEntry in fsae.hWhenChanged)
				{
					fsaccessElem.hWhenChanged[dictionaryEntry.Key] = dictionaryEntry.Value;
				}
				return;
			}
			base.Buffer.Push(fsae, fsae);
		}
	}
}

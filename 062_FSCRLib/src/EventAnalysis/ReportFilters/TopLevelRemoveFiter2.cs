using System;
using PrivaLio.DataBase;
using FSCRLib.DatabaseManagement;
using FSCRLib.EventAnalysis.Streams;
using FSCRLib.ShareAnalysis;

namespace FSCRLib.EventAnalysis.ReportFilters
{
	/// <summary>
	/// Filter which removes nested delete events from input stream.
	/// </summary>
	public class TopLevelRemoveFiter2 : SimpleFilter<FSChangeElem>
	{
		#region Class Fields

		long delayTicks;
		HashedBuffer<FSChangeElem, DateTime> store;

		#endregion

		/// <param name="bufSize">The maximum size of internal storage.</param>
		public TopLevelRemoveFiter2(int bufSize, long delay)
		{
			delayTicks = delay;
			store = new HashedBuffer<FSChangeElem,DateTime>(bufSize);
		}

		/// <summary>
		/// Filter function.
		/// </summary>
		/// <param name="fsce">Event to process.</param>
		/// <returns>True if not filtered, false if need to delete.</returns>
		protected override bool Filter(FSChangeElem fsce)
		{
			// Every event other than a successful Delete passes through untouched.
			if(fsce.ctChangeType!=ChangeType.Delete || fsce.ctEventType != EventType.etSuccess)
				return true;
			
			foreach(FSChangeElem fsce_in_store in store.GetBuffer())
			{
				// Only deletes whose path nests with a stored delete are compared.
				if(!ShareHelper.CheckDereferencedPathNesting(fsce_in_store.strObjectPath, fsce.strObjectPath, true)) 
				{
					continue;
				}
				if (ReportFilter.EqualsHashKeys(fsce.hWhoChanged, fsce_in_store.hWhoChanged))
				if(fsce.when.Ticks - store.Get(fsce_in_store).Ticks <= delayTicks)
				{
					store.Set(fsce_in_store, fsce.when);
					return false;
				}
			}	
			
			// A delete with no matching parent becomes a new top-level entry.
			store.Push(fsce, fsce.when);
			return true;
		}

		/// <summary>
		/// Flush user buffer.
		/// </summary>
		protected override void Flush()
		{
		}

		/// <summary>
		/// Reset internal states of filter (buffer will be empty after call).
		/// </summary>
		protected override void Reset()
		{
			store.Clear();
		}
	}
}

using System;
using FSCRLib.DatabaseManagement;
using FSCRLib.EventAnalysis.Streams;
using System.Security.Cryptography;
using System.Collections;
using FSCRLib.ShareAnalysis;

namespace FSCRLib.EventAnalysis.ReportFilters
{
	/// <summary>
	/// Filter allow only access to first level of nesting (other access events will be deleted).
	/// </summary>
	public class TopLevelAccessFilter : SimpleFilter<FSAccessElem>
	{
		#region Class Fields

		long delayTicks;
		HashedBuffer<FSAccessElem, DateTime> store;

		#endregion

		/// <param name="bufSize">The maximum size of internal storage.</param>
		/// <param name="delay">Time interval recomends to use ~ 2 sec (FSAccessElems recived with time difference less than passed delay will considered 'identical' and be deleted </param>
		public TopLevelAccessFilter(int bufSize, long delay)
		{
			delayTicks = delay;
			store = new HashedBuffer<FSAccessElem,DateTime>(bufSize);
		}

		/// <summary>
		/// Filter function.
		/// </summary>
		/// <param name="fsae">Event to process.</param>
		/// <returns>True if not filtered, false if need to delete.</returns>
		protected override bool Filter(FSAccessElem fsae)
		{
			// Only the first key of the time table is used as this access's timestamp, and an
			// access with no timestamps fails there.
			ArrayList arTimeStamp = new ArrayList(fsae.hWhenChanged.Keys);
			foreach(FSAccessElem fsae_in_store in store.GetBuffer())
			{
				// Only stored accesses whose path nests with the new one are candidates.
				if(!ShareHelper.CheckDereferencedPathNesting(fsae_in_store.strObjectPath, fsae.strObjectPath, false))
					continue;
					
				if(string.Equals(fsae.WhoChanged, fsae_in_store.WhoChanged, StringComparison.OrdinalIgnoreCase))
					if(((DateTime)arTimeStamp[0]).Ticks - store.Get(fsae_in_store).Ticks <= delayTicks)
					{
						store.Set(fsae_in_store, (DateTime)arTimeStamp[0]);
						return false;
					}
			}
			
			//succes access to the object
			//for top level detection failed access should not affect
			if(fsae.etEventType==EventType.etSuccess)
				store.Push(fsae, (DateTime)arTimeStamp[0]);
			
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

using System;
using FSCRLib.EventAnalysis.Streams;
using System.Collections;
using FSCRLib.DatabaseManagement;
using System.Security.Cryptography;
using PrivaLio.DataBase;


namespace FSCRLib.EventAnalysis.ReportFilters
{
	using Hash = Hashtable;
	
	/// <summary>
	/// Filter which convert event sequences of Add and ModifyContent for same objects into one event.
	/// </summary>
	public class ModifyEventsFilter : FilterWithHashedBuffer<FSChangeElem>
	{
		/// <summary>
		/// Puts given variable in buffer with checking all previously collecting events.
		/// If there is event already contains in buffer it will be replaced by a new one,
		/// unless the new event is of ModifyContent type.
		/// </summary>
		/// <param name="fsce">FSChangeElem to put.</param>
		protected override  void Put(FSChangeElem fsce)
		{
			// Membership uses the buffer's equality, which for these events is expected to be the
			// modify comparison, so similar Add and ModifyContent events collapse.
			if(Buffer.Contains(fsce))
			{
 				// A later ModifyContent is dropped so the earlier stored event, often the Add,
 				// survives.
 				if(fsce.ctChangeType == ChangeType.ModifyContent)
				{
					return;
				}
				
				// Any other matching event replaces the stored one.
				Buffer.Set(fsce, fsce);
				return;
			}
			Buffer.Push(fsce, fsce);
		}
	}
}

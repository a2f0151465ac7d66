using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Collections;
using FSCRLib.DatabaseManagement;
using PrivaLio.DataBase;

namespace FSCRLib.EventAnalysis.ReportFilters
{
	using Hash = Hashtable;

	/// <summary>
	/// Derivation of ModifyComparer which checks whether given FSChangeElemets represents similar
	/// modify events.
	/// </summary>
	public class ModifyComparer : IEqualityComparer<FSChangeElem>
	{
		#region Properties
		/// <summary>
		/// In ticks. Delay can be used to adjust result of Timestamp comparing.
		/// </summary>
		int _comparingDelay = 10000000;
		#endregion

		/// <summary>
		/// Creates ModifyComparer instance which compares timestamp with default delay.
		/// </summary>
		public ModifyComparer()
		{
		}

		/// <summary>
		/// Creates ModifyComparer instance which compares timestamp with given delay in ticks.
		/// </summary>
		/// <param name="delay">Delay in ticks.</param>
		public ModifyComparer(int delay)
		{
			this._comparingDelay = delay;
		}

		/// <summary>
		/// Compares given FSChangeElem objects. Checks event type, path, timestamp and whoChanged fields.
		/// </summary>
		public bool Equals(FSChangeElem x, FSChangeElem y)
		{
			// A null on either side is never equal, even when both are null.
			if(x == null || y == null) return false;			
			try
			{
				// Same reference short-circuits before any field is read, so an element with
				// missing details still equals itself.
				if((Object)x == (Object)y) return true;
				// Paths compare ignoring case, users by key set only, and timestamps must differ
				// by strictly less than the delay: with the default 10000000 ticks (one second),
				// events 0.5 s apart match and events exactly 1 s apart do not.
				if(CheckChangeType(x, y) &&
					string.Equals(x.strObjectPath, y.strObjectPath, StringComparison.OrdinalIgnoreCase) &&
					ReportFilter.EqualsHashKeys(x.hWhoChanged, y.hWhoChanged) &&
					Math.Abs(x.when.Ticks - y.when.Ticks) < _comparingDelay)
					return true;
			}
			catch(Exception)
			{
				// Any exception from a missing field or detail list counts as not equal.
				return false;
			}
			return false;
		}

		/// <summary>
		/// Checks change type of given FSChangeElem objects.
		/// </summary>
		/// <param name="b">FSChangeElem object.</param>
		/// <param name="e">FSChangeElem object.</param>
		private bool CheckChangeType(FSChangeElem b, FSChangeElem e)
		{
			// Same change type alone is not enough; both events must also qualify as modify
			// substitutes.
			if (b.ctChangeType == e.ctChangeType) //basic comparing
			{
				if (IsModifyEnable(b) && IsModifyEnable(e))
					return true;
			}
			//Create event with follow update event. Second event has change type Modify.
			if (b.ctChangeType == ChangeType.Add && e.ctChangeType == ChangeType.ModifyContent && IsModifyEnable(e) ||
				e.ctChangeType == ChangeType.Add && b.ctChangeType == ChangeType.ModifyContent && IsModifyEnable(b))
				return true;
			return false;
		}

		/// <summary>
		/// Checks whether given object can be considered a substitute of the 'modify' event.
		/// </summary>
		/// <param name="b">FSChangeElem object.</param>
		private bool IsModifyEnable(FSChangeElem b)
		{
			// Only the first detail entry decides; an event without details never matches another
			// distinct event.
			if (b.arrDetails == null || b.arrDetails.Count == 0)
				return false;

			FSChangeDetails det = (FSChangeDetails)b.arrDetails[0];
			// A data-alter detail qualifies only when its old value marks a file addition.
			if (string.Equals(det.strPropName, Resources.propname_DataAlter, StringComparison.OrdinalIgnoreCase))
			{
				//substitute Add with Content Modified. Create follow with update
				if (string.Equals(det.strOldVal, Resources.propoldvalue_AddFile, StringComparison.OrdinalIgnoreCase))
					return true;
				return false;
			}
			if (string.Equals(det.strPropName, Resources.propname_FileSize, StringComparison.OrdinalIgnoreCase))
				return true;
			if (string.Equals(det.strPropName, Resources.propname_Attributes, StringComparison.OrdinalIgnoreCase))
				return true;
			return false;
		}

		/// <summary>
		/// Serves as a hash function for a particular type [IEqualityComparer interface].
		/// </summary>
		public int GetHashCode(FSChangeElem obj)
		{
			int hash;
			if (obj.strObjectPath != null)
			{
				// ModifyContent hashes as Add so that Add and ModifyContent pairs that Equals
				// accepts land in the same bucket; the user count and case-insensitive path are
				// the only other inputs, and time is left out since Equals uses a tolerance.
				hash = (obj.ctChangeType == ChangeType.ModifyContent) ? (int)ChangeType.Add : (int)obj.ctChangeType;
				hash ^= obj.hWhoChanged.Count ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.strObjectPath);
			}
			else
			{
				hash = (obj.ctChangeType == ChangeType.ModifyContent) ? (int)ChangeType.Add : (int)obj.ctChangeType;
				hash ^= obj.hWhoChanged.Count;
			}
			return hash.GetHashCode();
		}
	}
}

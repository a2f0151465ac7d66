/*
 * Value type with two flags that steer how data sets are read and written, compared by value over
 * both flags. Copies are independent, so changing one never affects another.
 */
using System;

namespace Ellavan.Spa.Common.Data
{
	public struct DataSetTraits : IEquatable<DataSetTraits>
	{
		private bool _useRecordSeparator;
		private bool _navigateToForwardByUsingRead;

		public bool UseRecordSeparator
		{
			get { return _useRecordSeparator; }
			set { _useRecordSeparator = value; }
		}

		public bool NavigateToForwardByUsingRead
		{
			get { return _navigateToForwardByUsingRead; }
			set { _navigateToForwardByUsingRead = value; }
		}

		#region Implementation of IEquatable<DataSetTraits>

		public bool Equals(DataSetTraits other)
		{
			return UseRecordSeparator.Equals(other.UseRecordSeparator) &&
				NavigateToForwardByUsingRead.Equals(other.NavigateToForwardByUsingRead);
		}

		public static bool operator ==(DataSetTraits first, DataSetTraits second)
		{
			// object.Equals boxes both values and reaches the overridden Equals(object), so ==
			// compares both flags exactly as Equals(DataSetTraits) does.
			return object.Equals(first, second);
		}

		public static bool operator !=(DataSetTraits first, DataSetTraits second)
		{
			return !(first == second);
		}

		public override bool Equals(object obj)
		{
			if (obj == null) { return false; }

			// Any object that is not a DataSetTraits, including null, is unequal.
			return obj is DataSetTraits && Equals((DataSetTraits)obj);
		}

		public override int GetHashCode()
		{
			bool hash1 = UseRecordSeparator;
			unchecked
			{
				// bool hashes to 1 for true and 0 for false, so the four combinations give
				// distinct codes: (true,false) gives 397, (false,true) gives 1, (true,true) gives
				// 396 and (false,false) gives 0.
				int hashCode = hash1.GetHashCode() * 397;
				bool hash2 = NavigateToForwardByUsingRead;
				int result = hashCode ^ hash2.GetHashCode();

				return result;
			}
		}

		#endregion
	}
}

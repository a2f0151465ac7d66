/*
 * Converts values between enum types by matching underlying numbers rather than names, and lists
 * or bulk-converts enum members. SafeCast and CanCast read the source's number through
 * GetUnderlyingValue and test it against the destination type with Enum.IsDefined. Both
 * GetMappedValues overloads apply them value by value. Generic constraints here cannot demand an
 * enum, so the public conversion and listing methods check with CheckIsEnum at runtime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;


namespace Ellavan.Spa.Common
{
	public static class EnumExtensions
	{
		/// <summary>
		/// Matching is by number, not by name: a source member with value 2 becomes whichever
		/// destination member has value 2. A value with no destination member throws
		/// InvalidCastException, and so does a flags combination that is not itself declared.
		/// </summary>
		public static TDestEnum SafeCast<TDestEnum>( this Enum source ) where TDestEnum : struct, IComparable, IFormattable, IConvertible
		{
			if (source == null)
            {
				throw new ArgumentNullException("source");
            }

			CheckIsEnum( typeof(TDestEnum) );

            object underlyingValue = GetUnderlyingValue( source );

			// Enum.IsDefined throws ArgumentException when the boxed value's type differs from
			// TDestEnum's underlying type, so both enums need the same underlying type.
			if (Enum.IsDefined(typeof( TDestEnum ), underlyingValue))
			{
				return (TDestEnum)Enum.ToObject( typeof(TDestEnum), underlyingValue );
			}

			throw new InvalidCastException(
				string.Format(CultureInfo.InvariantCulture, 
							  "Error converting enumeration {0} value {1} to enumeration {2} ", 
							  source.GetType(), source.ToString(), typeof(TDestEnum).ToString()));
		}

		public static bool CanCast<TDestEnum>( this Enum source ) where TDestEnum : struct, IComparable, IFormattable, IConvertible
		{
			CheckIsEnum( typeof(TDestEnum) );
			return Enum.IsDefined( typeof(TDestEnum), GetUnderlyingValue( source ) );
		}

		/// <summary>
		/// Every source member must exist by number in the destination, or SafeCast throws partway
		/// through. Aliased source members compare equal, so they write the same key.
		/// </summary>
		public static IDictionary<TSourceEnum, TDestEnum> GetMappedValues<TSourceEnum, TDestEnum>() 
            where TSourceEnum : struct, IComparable, IFormattable, IConvertible
            where TDestEnum   : struct, IComparable, IFormattable, IConvertible
		{
			CheckIsEnum( typeof(TSourceEnum) );
			CheckIsEnum( typeof(TDestEnum) );

			var result = new Dictionary<TSourceEnum, TDestEnum>();
			foreach (TSourceEnum enumValue in Enum.GetValues( typeof(TSourceEnum) ))
			{
				result[enumValue] = (enumValue as Enum).SafeCast<TDestEnum>();
			}

			return result;
		}

		/// <summary>
		/// With skipNotMapped false, the first unmapped value throws; with true, it is dropped.
		/// Distinct source values that map to one destination value leave a single entry.
		/// </summary>
		public static HashSet<TDestEnum> GetMappedValues<TSourceEnum, TDestEnum>( HashSet<TSourceEnum> source, bool skipNotMapped )
            where TSourceEnum : struct, IComparable, IFormattable, IConvertible
            where TDestEnum   : struct, IComparable, IFormattable, IConvertible
		{
			if (source == null)
            {
				throw new ArgumentNullException( "source" );
            }
			
			CheckIsEnum( typeof(TSourceEnum) );
			CheckIsEnum( typeof(TDestEnum) );

			var result = new HashSet<TDestEnum>();
			foreach (var srcValue in source)
			{
				Enum enumValue = srcValue as Enum;

				if (skipNotMapped && !enumValue.CanCast<TDestEnum>())
					continue;

				result.Add( enumValue.SafeCast<TDestEnum>() );
			}

			return result;
		}

		public static IEnumerable<TEnum> GetValues<TEnum>() where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			CheckIsEnum( typeof(TEnum) );
			return Enum.GetValues( typeof(TEnum) ).Cast<TEnum>();
		}
		#region Private

		public static void CheckIsEnum( Type type )
		{
			if (!type.IsEnum)
			{
				throw new ArgumentException( "This method only takes enumerations." );
			}
		}

		/// <summary>
		/// Convert.ChangeType unboxes the enum to its integral type, so a byte-based member becomes
		/// a boxed byte. That is the form Enum.IsDefined and Enum.ToObject take.
		/// </summary>
		private static object GetUnderlyingValue( Enum source )
		{
			Type sourceType = Enum.GetUnderlyingType(source.GetType());
			return Convert.ChangeType(source, sourceType);
		}
		#endregion
	}
}

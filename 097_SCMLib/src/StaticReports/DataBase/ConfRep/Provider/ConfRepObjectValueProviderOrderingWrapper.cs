/*
 * Reorders the values of another provider so that values whose object type is in lastOrderTypes
 * come after all other values. The relative order inside each group is kept. The target's
 * collection is enumerated twice per pass, once per group, so it must return the same values each
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.StaticReports.DataBase.ConfRep.Provider
{
	public class ConfRepObjectValueProviderOrderingWrapper : IConfRepObjectValueProvider
	{
		public ConfRepObjectValueProviderOrderingWrapper(IConfRepObjectValueProvider target, IEnumerable<string> lastOrderTypes)
		{
			if (target == null)
			{
				throw new ArgumentNullException(af.xh(-1182982505));
			}
			if (lastOrderTypes == null)
			{
				throw new ArgumentNullException(af.xh(-1182982494));
			}
			this.target = target;
			this.lastOrderTypes = lastOrderTypes;
		}

		/// <summary>
		/// Example: types A, B, C, A with lastOrderTypes {B} come out as A, C, A, B. The trailing
		/// pass only starts after the leading pass is fully consumed.
		/// </summary>
		public IEnumerable<IConfRepObjectValue2> GetConfRepObjectValueCollection()
		{
			return this.GetLeadingValues().Concat(this.GetTrailingValues());
		}

		/// <summary>
		/// Values of every type not in lastOrderTypes, in the order the target yields them.
		/// </summary>
		private IEnumerable<IConfRepObjectValue2> GetLeadingValues()
		{
			return from objectValue in this.target.GetConfRepObjectValueCollection()
				where this.IsLeading(objectValue)
				select objectValue;
		}

		/// <summary>
		/// Second, separate enumeration of the target. A provider that yields different values on
		/// each call can repeat values or lose them here.
		/// </summary>
		private IEnumerable<IConfRepObjectValue2> GetTrailingValues()
		{
			return from objectValue in this.target.GetConfRepObjectValueCollection()
				where this.IsTrailing(objectValue)
				select objectValue;
		}

		/// <summary>
		/// IsLeading and IsTrailing are exact complements, so each value falls into exactly one
		/// group.
		/// </summary>
		private bool IsLeading(IConfRepObjectValue2 objectValue)
		{
			return !this.lastOrderTypes.Contains(objectValue.ConfRepObject.ObjectType);
		}

		private bool IsTrailing(IConfRepObjectValue2 objectValue)
		{
			return this.lastOrderTypes.Contains(objectValue.ConfRepObject.ObjectType);
		}

		private readonly IConfRepObjectValueProvider target;

		private readonly IEnumerable<string> lastOrderTypes;
	}
}

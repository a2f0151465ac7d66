/*
 * Wraps another provider and passes on its values lazily, dropping every value whose object type
 * is in the given list while keeping the rest in their original order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.StaticReports.DataBase.ConfRep.Provider
{
	public class ConfRepObjectValueProviderFilterinWrapper : IConfRepObjectValueProvider
	{
		/// <summary>
		/// Both arguments are stored as given. Changes to the typesToFilter sequence after
		/// construction affect later enumerations.
		/// </summary>
		public ConfRepObjectValueProviderFilterinWrapper(IConfRepObjectValueProvider target, IEnumerable<string> typesToFilter)
		{
			if (typesToFilter == null)
			{
				throw new ArgumentNullException(af.xh(-1182982656));
			}
			if (target == null)
			{
				throw new ArgumentNullException(af.xh(-1182982625));
			}
			this.typesToFilter = typesToFilter;
			this.target = target;
		}

		public IEnumerable<IConfRepObjectValue2> GetConfRepObjectValueCollection()
		{
			// Deferred, so the target is only asked for values when the result is enumerated.
			return from objectValue in this.target.GetConfRepObjectValueCollection()
				where this.IsNotFiltered(objectValue)
				select objectValue;
		}

		/// <summary>
		/// True when the type is absent from the list. For example, with the list {"File"}, a
		/// "Registry" value passes and a "File" value is dropped. The match uses the collection's
		/// own Contains if it has one, otherwise default string equality.
		/// </summary>
		private bool IsNotFiltered(IConfRepObjectValue2 objectValue)
		{
			return !this.typesToFilter.Contains(objectValue.ConfRepObject.ObjectType);
		}

		private readonly IEnumerable<string> typesToFilter;

		private readonly IConfRepObjectValueProvider target;
	}
}

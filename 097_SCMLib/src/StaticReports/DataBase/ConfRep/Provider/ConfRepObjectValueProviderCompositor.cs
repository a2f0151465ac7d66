/*
 * Merges the value streams of several providers into one, yielding every value of the first
 * provider, then every value of the second, and so on in the order the providers are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.StaticReports.DataBase.ConfRep.Provider
{
	public class ConfRepObjectValueProviderCompositor : IConfRepObjectValueProvider
	{
		/// <summary>
		/// The sequence is kept as given, not copied, so it is walked again on each call to
		/// GetConfRepObjectValueCollection.
		/// </summary>
		public ConfRepObjectValueProviderCompositor(IEnumerable<IConfRepObjectValueProvider> targets)
		{
			if (targets == null)
			{
				throw new ArgumentNullException(af.xh(-1182982539));
			}
			this.targets = targets;
		}

		/// <summary>
		/// The query is deferred, so no provider is asked for values until the result is
		/// enumerated. It is asked again on each fresh enumeration.
		/// </summary>
		public IEnumerable<IConfRepObjectValue2> GetConfRepObjectValueCollection()
		{
			return (from valuesProvider in targets
					from consRepObjectValue in valuesProvider.GetConfRepObjectValueCollection()
					select consRepObjectValue);
		}

		private readonly IEnumerable<IConfRepObjectValueProvider> targets;
	}
}

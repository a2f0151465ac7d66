/*
 * Data contract carrying the options for one collection run, passed to
 * IStateInTimeService.StartCollect. Each property is a DataMember with no Name, Order or
 * IsRequired, so it travels under its property name. A member missing from a message stays at its
 * type default: 0, false or TimeSpan.Zero.
 */
using System;

namespace Ellavan.Spa.Services.Interfaces.StateInTime
{
	[System.Runtime.Serialization.DataContractAttribute()]
	public class SitConfiguration
	{
		/// <summary>
		/// A value of zero here arrives as is, because the contract applies no minimum.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int ThreadCount { get; set; }
		[System.Runtime.Serialization.DataMemberAttribute()]
		public  bool CollectListItems { get; set; }
		[System.Runtime.Serialization.DataMemberAttribute()]
		public bool CollectShareByLinkObjects { get; set; }
		/// <summary>
		/// Row limit for list item queries, an int with no range check in the contract.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int ListItemQueryRowLimit { get; set; }
		[System.Runtime.Serialization.DataMemberAttribute()]
		public bool AllFarm { get; set; }
		 [System.Runtime.Serialization.DataMemberAttribute()]
		public bool ResolveAdOnAgent { get; set; }
		/// <summary>
		/// ResolveAdThreadCount, ResolveAdRetryTimeout and ResolveAdRowLimit are plain ints, and
		/// the contract gives them no units.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int ResolveAdThreadCount { get; set; }
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int ResolveAdRetryTimeout { get; set; }
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int ResolveAdRowLimit { get; set; }
		/// <summary>
		/// Sent as a TimeSpan, which DataContractSerializer writes as an XML duration.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		public TimeSpan CollectPeriod { get; set; }
	}
}

/*
 * Extends WebSite with the Site it belongs to and its parent web's Id.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[DataContract]
	public class WebSiteConfiguration : WebSite
	{
		/// <summary>
		/// A fixed static Id shared by every instance.
		/// </summary>
		public static readonly Guid AllWebSiteFakeElementId = new Guid("be4b590a-3cc0-4223-af6f-45275e69e332");

		[DataMember]
		public Site Site { get; set; }

		[DataMember]
		public Guid ParentWebId { get; set; }
	}
}

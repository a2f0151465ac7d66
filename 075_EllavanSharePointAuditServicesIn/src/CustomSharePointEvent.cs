using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// Carries raw audit values as stored, next to the typed events in an EventCollection.
	/// </summary>
	[DataContract]
	public class CustomSharePointEvent
	{
		/// <summary>
		/// Gets or sets the object Id.
		/// </summary>
		[DataMember]
		public Guid ItemId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the object type.
		/// </summary>
		[DataMember]
		public AuditEventItemType ItemType
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the user Id.
		/// </summary>
		[DataMember]
		public Int32 UserId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the document location.
		/// </summary>
		[DataMember]
		public String DocLocation
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the database time.
		/// </summary>
		[DataMember]
		public DateTime DatabaseTime
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the EventData column from dbo.AuditData.
		/// </summary>
		[DataMember]
		public String EventData
		{
			get;
			set;
		}
	}
}

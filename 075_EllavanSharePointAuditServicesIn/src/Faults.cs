using System;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace EllaVan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// The fault every SharePoint data service operation declares; a Serializable exception type
	/// with the standard constructor set, in the namespace its FaultContract URIs name.
	/// </summary>
	[Serializable]
	public class ServerRuntimeException : SystemException
	{
		public ServerRuntimeException()
			: base()
		{ }

		public ServerRuntimeException(string message)
			: base(message)
		{ }

		public ServerRuntimeException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		/// <summary>
		/// This constructor is required so the exception can be rebuilt when it is deserialized
		/// across boundaries.
		/// </summary>
		protected ServerRuntimeException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}

	/// <summary>
	/// FarmId is not set by the serialization constructor, so it stays
	/// empty on an instance rebuilt across boundaries.
	/// </summary>
	[Serializable]
	public class FarmNotFoundException : SystemException
	{
		public FarmNotFoundException(Guid farmId, string message)
			: base(message)
		{
			FarmId = farmId;
		}

		protected FarmNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }

		public Guid FarmId { get; private set; }
	}

	/// <summary>
	/// WebApplicationId is not set by the serialization constructor, so it stays
	/// empty on an instance rebuilt across boundaries.
	/// </summary>
	[Serializable]
	public class WebApplicationNotFoundException : SystemException
	{
		public WebApplicationNotFoundException(Guid webApplicationId, string message)
			: base(message)
		{
			WebApplicationId = webApplicationId;
		}

		protected WebApplicationNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }

		public Guid WebApplicationId { get; private set; }
	}

	/// <summary>
	/// SiteKey is not set by the serialization constructor, so it stays
	/// null on an instance rebuilt across boundaries.
	/// </summary>
	[Serializable]
	public class SiteNotFoundException : SystemException
	{
		public SiteNotFoundException(SiteKey siteKey, string message)
			: base(message)
		{
			SiteKey = siteKey;
		}

		protected SiteNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }

		public SiteKey SiteKey { get; private set; }
	}

	/// <summary>
	/// WebSiteKey is not set by the serialization constructor, so it stays
	/// null on an instance rebuilt across boundaries.
	/// </summary>
	[Serializable]
	public class WebSiteNotFoundException : SystemException
	{
		public WebSiteNotFoundException(WebSiteKey webSiteKey, string message)
			: base(message)
		{
			WebSiteKey = webSiteKey;
		}

		protected WebSiteNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }

		public WebSiteKey WebSiteKey { get; private set; }
	}

	/// <summary>
	/// ListKey is not set by the serialization constructor, so it stays
	/// null on an instance rebuilt across boundaries.
	/// </summary>
	[Serializable]
	public class ListNotFoundException : SystemException
	{
		public ListNotFoundException(ListKey listKey, string message)
			: base(message)
		{
			ListKey = listKey;
		}

		protected ListNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }

		public ListKey ListKey { get; private set; }
	}

	/// <summary>
	/// ListItemKey is not set by the serialization constructor, so it stays
	/// null on an instance rebuilt across boundaries.
	/// </summary>
	[Serializable]
	public class ListItemNotFoundException : SystemException
	{
		public ListItemNotFoundException(ListItemKey listItemKey, string message)
			: base(message)
		{
			ListItemKey = listItemKey;
		}

		protected ListItemNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }

		public ListItemKey ListItemKey { get; private set; }
	}
}

/*
 * Defines audit operation codes and the scope filters used with them. AuditOperation takes its
 * numbers from the per-object enums below, which run without gaps from 0 (SiteDeleted) to 18
 * (Undeclare), so a value can be cast between AuditOperation and its source enum and keep its
 * meaning. The filter enums reuse the bits 1, 2 and 4 of AuditOperationFilters and write them to
 * XML as the strings "1", "2" and "4" from SerializeProperties.
 */
using System;
using System.Xml.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
	public enum AuditOperation
	{
		/// <summary>
		/// SiteAuditOperation.SiteDeleted has no initializer, so this is 0.
		/// </summary>
		SiteDeleted = (int)SiteAuditOperation.SiteDeleted,

		/// <summary>
		/// Web operations are 1 to 4, and each source enum starts one past where the previous one
		/// ends.
		/// </summary>
		WebAdding = (int)WebAuditOperation.WebAdding,
		WebDeleted = (int)WebAuditOperation.WebDeleted,
		WebMoved = (int)WebAuditOperation.WebMoved,
		WebProvisioned = (int)WebAuditOperation.WebProvisioned,

		/// <summary>
		/// List operations are 5 and 6.
		/// </summary>
		ListAdded = (int)ListAuditOperation.ListAdded,
		ListDeleted = (int)ListAuditOperation.ListDeleted,

		/// <summary>
		/// Item operations run from 7 (ItemAdded) to 16 (ItemAttachmentDeleted).
		/// </summary>
		ItemAdded = (int)ItemAuditOperation.ItemAdded,
		ItemDeleted = (int)ItemAuditOperation.ItemDeleted,
		ItemUpdated = (int)ItemAuditOperation.ItemUpdated,
		ItemFileConverted = (int)ItemAuditOperation.ItemFileConverted,
		ItemFileMoved = (int)ItemAuditOperation.ItemFileMoved,
		ItemCheckedIn = (int)ItemAuditOperation.ItemCheckedIn,
		ItemCheckedOut = (int)ItemAuditOperation.ItemCheckedOut,
		ItemUncheckedOut = (int)ItemAuditOperation.ItemUncheckedOut,
		ItemAttachmentAdded = (int)ItemAuditOperation.ItemAttachmentAdded,
		ItemAttachmentDeleted = (int)ItemAuditOperation.ItemAttachmentDeleted,

		/// <summary>
		/// Custom events follow the item range at 17 and 18.
		/// </summary>
		ItemDeclare = (int)CustomEventName.Declare,
		ItemUndeclare = (int)CustomEventName.Undeclare,

		/// <summary>
		/// ReceiverError has no source enum and takes 19, one past ItemUndeclare, so adding a
		/// member above it shifts both it and ListUpdated.
		/// </summary>
		ReceiverError,

		/// <summary>
		/// The agent's ListUpdated (20), so the two enums keep mapping number for number.
		/// </summary>
		ListUpdated
	}

	public enum SiteAuditOperation
	{
		SiteDeleted
	}

	public enum WebAuditOperation
	{
		WebAdding = 1,
		WebDeleted,
		WebMoved,
		WebProvisioned
	}

	public enum ListAuditOperation
	{
		ListAdded = 5,
		ListDeleted
	}

	public enum ItemAuditOperation
	{
		ItemAdded = 7,
		ItemDeleted,
		ItemUpdated,
		ItemFileConverted,
		ItemFileMoved,
		ItemCheckedIn,
		ItemCheckedOut,
		ItemUncheckedOut,
		ItemAttachmentAdded,
		ItemAttachmentDeleted
	}

	public enum CustomEventName
	{
		Declare = 17,
		Undeclare
	}

	/// <summary>
	/// As a Flags enum, scopes combine, and XmlSerializer writes a combined value as
	/// space-separated names, for example ThisObject | AllChildsObjects (5) as "1 4".
	/// </summary>
	[Flags]
	public enum AuditOperationFilters
	{
		[XmlEnum(Name = SerializeProperties.ThisObjectElementName)]
		ThisObject = 0x1,
		[XmlEnum(Name = SerializeProperties.ThisObjectChildsOnlyElementName)]
		ThisObjectChildsOnly = 0x2,
		[XmlEnum(Name = SerializeProperties.AllChildObjectsElementName)]
		AllChildsObjects = 0x4
	}

	/// <summary>
	/// Each level-specific enum keeps, for every member it has, the same bit as
	/// AuditOperationFilters, so casting it to AuditOperationFilters keeps its meaning. The members
	/// present are the scopes offered for that pairing of level and object kind.
	/// </summary>
	[Flags]
	public enum SiteLevelSiteOperationFilters
	{
		[XmlEnum(Name = SerializeProperties.ThisObjectElementName)]
		ThisObject = 0x1
	}

	[Flags]
	public enum SiteLevelWebOperationFilters
	{
		[XmlEnum(Name = SerializeProperties.ThisObjectChildsOnlyElementName)]
		ThisObjectChildsOnly = 0x2,
		[XmlEnum(Name = SerializeProperties.AllChildObjectsElementName)]
		AllChildsObjects = 0x4
	}

	[Flags]
	public enum SiteLevelListOperationFilters
	{
		[XmlEnum(Name = SerializeProperties.AllChildObjectsElementName)]
		AllChildsObjects = 0x4
	}

	[Flags]
	public enum SiteLevelItemOperationFilters
	{
		[XmlEnum(Name = SerializeProperties.AllChildObjectsElementName)]
		AllChildsObjects = 0x4
	}

	[Flags]
	public enum WebLevelWebOperationFilters
	{
		[XmlEnum(Name = SerializeProperties.ThisObjectElementName)]
		ThisObject = 0x1,
		[XmlEnum(Name = SerializeProperties.ThisObjectChildsOnlyElementName)]
		ThisObjectChildsOnly = 0x2
	}

	[Flags]
	public enum WebLevelViewWebOperationFilters
	{
		[XmlEnum(Name = SerializeProperties.ThisObjectElementName)]
		ThisObject = 0x1,
		[XmlEnum(Name = SerializeProperties.AllChildObjectsElementName)]
		AllChildsObjects = 0x4
	}

	[Flags]
	public enum WebLevelListOperationFilters
	{
		[XmlEnum(Name = SerializeProperties.ThisObjectChildsOnlyElementName)]
		ThisObjectChildsOnly = 0x2
	}

	[Flags]
	public enum WebLevelItemOperationFilters
	{
		[XmlEnum(Name = SerializeProperties.ThisObjectChildsOnlyElementName)]
		ThisObjectChildsOnly = 0x2
	}

	[Flags]
	public enum ListLevelListOperationFilters
	{
		[XmlEnum(Name = SerializeProperties.ThisObjectElementName)]
		ThisObject = 0x1,
	}

	[Flags]
	public enum ListLevelItemOperationFilters
	{
		[XmlEnum(Name = SerializeProperties.AllChildObjectsElementName)]
		AllChildsObjects = 0x4
	}

	[Flags]
	public enum ItemLevelItemOperationFilters
	{
		[XmlEnum(Name = SerializeProperties.ThisObjectElementName)]
		ThisObject = 0x1,
		[XmlEnum(Name = SerializeProperties.AllChildObjectsElementName)]
		AllChildsObjects = 0x4
	}
}

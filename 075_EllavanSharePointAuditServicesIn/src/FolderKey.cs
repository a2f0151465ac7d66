using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// Adds nothing to ListItemKey; a separate type lets callers tell a folder key from an item
	/// key.
	/// </summary>
	[DataContract]
	public class FolderKey : ListItemKey
	{
		/// <summary>
		/// Initializes a new instance of <see cref="FolderKey"/> class.
		/// </summary>
		public FolderKey()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="FolderKey"/> class with the specified folder ID and list key.
		/// </summary>
		/// <param name="id">The folder ID.</param>
		/// <param name="listKey"><see cref="ListKey"/> object, representing the list where the folder is stored.</param>
		public FolderKey(Guid id, ListKey listKey)
			: base(id, listKey)
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="FolderKey"/> class with the specified folder key.
		/// </summary>
		/// <param name="other">A <see cref="FolderKey"/> value.</param>
		public FolderKey(FolderKey other)
			: base((ListItemKey)other)
		{
		}
	}
}

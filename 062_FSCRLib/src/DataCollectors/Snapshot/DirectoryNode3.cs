/*
 * Represents one directory in a tree walk as a node linked to its parent, carrying a volume id, a
 * directory-information class and an enumerator over its entries that is opened on first use.
 * Child nodes are built from a parent node and inherit its information class. A child takes its
 * volume id from the parent, or from the parent's reparse target when the parent was reached
 * through a reparse point. Full paths are rebuilt by walking the parent links up to the root, and
 * loop detection walks the same chain.
 */
namespace FSCRLib.DataCollectors.Snapshot
{
	using FSCRLib.NtApi.NativeStructures;
	using FSCRLib.ShareAnalysis;
	using System;

	internal class DirectoryNode3
	{
		private string name;
		/// <summary>
		/// Null unless the three-argument constructor supplied it; children read it to choose their
		/// volume id, and CheckJunctionLoop reads it to detect cycles.
		/// </summary>
		private ReparsePointData reparseData;
		private ulong volumeId;
		private DirectoryNode3 parent;
		/// <summary>
		/// Created on first access through Enumer and then kept, so a node that is handed back
		/// later resumes listing where it stopped instead of starting over.
		/// </summary>
		private FindEnumerator2 enumerator;
		private FILE_INFORMATION_CLASS infoClass;
		private ITreeTraverseState treeTraverseState;

		public DirectoryNode3(string name, ulong volumeId, FILE_INFORMATION_CLASS infoClass)
		{
			this.name = name;
			this.volumeId = volumeId;
			this.infoClass = infoClass;
		}

		public DirectoryNode3(string name, DirectoryNode3 parent)
		{
			this.name = name;
			this.parent = parent;
			infoClass = parent.FileInfoClass;

			// A child of a reparse-point node lies on the target's volume, so it takes the
			// target's volume id rather than the parent's.
			if (parent.reparseData != null)
			{
				volumeId = parent.reparseData.ReparseTargetFileId.VolumeId;
			}
			else
			{
				volumeId = parent.volumeId;
			}
		}

		public DirectoryNode3(string name, DirectoryNode3 parent, ReparsePointData reparseData) :
			this(name, parent)
		{
			this.reparseData = reparseData;
		}

		public string FullName
		{
			get
			{
				if (CheckIsRoot())
				{
					return name;
				}
				// Recomputed on each call by recursing up to the root; e.g. a root "C:\data" with
				// child "a" and grandchild "b" yields Combine(Combine("C:\data", "a"), "b").
				return Funcs.Combine((parent).FullName, name);
			}
		}

		public ulong VolumeId
		{
			get
			{
				return volumeId;
			}
		}

		public FindEnumerator2 Enumer
		{
			get
			{
				if (enumerator == null)
				{
					enumerator = new FindEnumerator2(FullName, infoClass);
				}
				return enumerator;
			}
		}

		private bool CheckIsRoot()
		{
			return parent == null;
		}

		internal FILE_INFORMATION_CLASS FileInfoClass
		{
			get
			{
				return infoClass;
			}
		}

		public ITreeTraverseState TraverseState
		{
			get
			{
				return treeTraverseState;
			}

			set
			{
				treeTraverseState = value;
			}
		}

		/// <summary>
		/// True only when the reparse-point attribute bit is set and the tag is one of the two DFS
		/// tags.
		/// </summary>
		public static bool CheckDfsReparsePoint(FileIdFullDirInformation info)
		{
			if ((info.FileAttributes & (uint)FileAttributes.ReparsePoint) > 0
				&& (info.ReparseTag == (uint)ReparseTags.IO_REPARSE_TAG_DFS
				|| info.ReparseTag == (uint)ReparseTags.IO_REPARSE_TAG_DFSR))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only for a reparse point tagged as a symlink or a mount point; these are the
		/// entries that get ReparsePointData when a child node is built.
		/// </summary>
		public static bool CheckSymLink(FileIdFullDirInformation info)
		{
			if ((info.FileAttributes & (uint)FileAttributes.ReparsePoint) > 0
				&& (info.ReparseTag == (uint)ReparseTags.IO_REPARSE_TAG_SYMLINK
				|| info.ReparseTag == (uint)ReparseTags.IO_REPARSE_TAG_MOUNT_POINT))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// This function checks for infinite loop with a junction point at the time of directory tree traversal.
		/// </summary>
		public bool CheckJunctionLoop(FileIdInfo target)
		{
			// Checks this node first and then recurses through every ancestor. A node counts only
			// if it carries symlink or mount-point data whose own file id equals target, and
			// reaching the root ends the walk with false.
			if (reparseData != null && (reparseData.ReparseTag == (uint)ReparseTags.IO_REPARSE_TAG_MOUNT_POINT
				|| reparseData.ReparseTag == (uint)ReparseTags.IO_REPARSE_TAG_SYMLINK) && reparseData.FileIdInfo.Equals(target))
			{
				return true;
			}
			if (parent != null)
			{
				return parent.CheckJunctionLoop(target);
			}
			return false;
		}

		/// <summary>
		/// Holds the reparse tag, the file id of the link entry itself and the file id of what it
		/// points to.
		/// </summary>
		public class ReparsePointData
		{
			private uint reparseTag;
			private FileIdInfo fileIdInfo;
			private FileIdInfo reparseTargetFileId;

			public ReparsePointData(uint reparseTag, FileIdInfo fileIdInfo, FileIdInfo reparseTargetFileId)
			{
				this.reparseTag = reparseTag;
				this.fileIdInfo = fileIdInfo;
				this.reparseTargetFileId = reparseTargetFileId;
			}

			public uint ReparseTag
			{
				get
				{
					return reparseTag;
				}
			}

			public FileIdInfo FileIdInfo
			{
				get
				{
					return fileIdInfo;
				}
			}

			public FileIdInfo ReparseTargetFileId
			{
				get
				{
					return reparseTargetFileId;
				}
			}
		}
	}
}

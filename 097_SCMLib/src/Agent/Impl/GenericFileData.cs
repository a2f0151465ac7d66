/*
 * Serializable holder for a list of relative data paths whose getter never returns null.
 */
using System.Collections.Generic;

namespace SCMLib.Agent.Impl
{
	[System.Serializable]
	internal class GenericFileData
	{
		private ICollection<string> relativeDataPaths = new List<string>();

		public GenericFileData()
		{
		}

		public GenericFileData(ICollection<string> paths)
		{
			// Stores the caller's collection itself, so later changes through either reference are
			// shared.
			relativeDataPaths = paths;
		}

		public ICollection<string> RelativeDataPaths
		{
			get
			{
				// A null value, whether passed to the constructor, set, or left by
				// deserialization, is replaced with an empty list on first read.
				if (relativeDataPaths == null)
				{
					relativeDataPaths = new List<string>();
				}
				return relativeDataPaths;
			}
			set
			{
				relativeDataPaths = value;
			}
		}
	}
}

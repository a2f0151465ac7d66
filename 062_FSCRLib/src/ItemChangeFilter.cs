/*
 * Filters file system events down to those under paths where the given file items and destination
 * shares overlap. The constructor reduces every source and destination pair to a case-insensitive
 * set of UNC paths. The nested FilterCore, built once and handed out by CreateFilterCore, passes
 * an event when its object path nests under any path in that set.
 */
using System;
using System.Collections.Generic;

using FSCRLib.DatabaseManagement.NG;
using FSCRLib.ShareAnalysis;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib
{
	#region class ItemChangeFilter
	internal class ItemChangeFilter : SimpleFilter<FsEvent>
	{
		#region constructor
		/// <summary>
		/// For given source item, constructs destination item pairs where source is nested into destination.
		/// </summary>
		public ItemChangeFilter(IEnumerable<SharePath> fileItems, IEnumerable<SharePath> destiationItems)
		{
			// build dereferenced to destination share pairs
			var paths = new HashSet20<string>(StringComparer.OrdinalIgnoreCase);
			foreach (var item in fileItems)
			{
				var fileDirPath = item.ConstructUncPath();
				foreach (var item2 in destiationItems)
				{
					var destinationShareUncPath = item2.ConstructUncPath();
					// For a pair nested in one direction the destination path is kept, in the
					// other the file path; unrelated pairs add nothing, so an empty set makes the
					// filter reject every event.
					if (ShareHelper.CheckDereferencedPathNesting(fileDirPath, destinationShareUncPath))
						paths.Put(destinationShareUncPath);
					else if (ShareHelper.CheckDereferencedPathNesting(destinationShareUncPath, fileDirPath))
						paths.Put(fileDirPath);
				}
			}

			_filterCore = new FilterCore(paths);
		}
		#endregion

		#region FilterCore
		sealed class FilterCore : IFilterCore
		{
			public FilterCore(HashSet20<string> paths)
			{
				_paths = paths;
			}

			public bool Filter(FsEvent fsEvent)
			{
				// Add and Remove events are checked with the multiple flag set on the nesting
				// test.
				var multiple = fsEvent.ChangeType == ChangeType.Remove || fsEvent.ChangeType == ChangeType.Add;
				foreach (var path in _paths.Keys)
				{
					if (ShareHelper.CheckDereferencedPathNesting(path, fsEvent.ObjectPath, multiple))
						return true;
				}
				return false;
			}

			HashSet20<string> _paths;
		}
		#endregion

		#region protected FilterCore CreateFilterCore
		protected override IFilterCore CreateFilterCore() { return _filterCore; }
		#endregion

		#region fields
		FilterCore _filterCore;
		#endregion


	}
	#endregion
}

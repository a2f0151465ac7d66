/*
 * Expands events into one copy per converted path. An event's path is read through an
 * IPathProvider and converted by the IPathConverter, and each result is written into a fresh
 * clone. An event whose path converts to nothing disappears from the output, while one that
 * converts to several paths is duplicated. Move events also have their moved object name
 * converted.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.ServerAnalysis;

namespace FSCRLib.EventAnalysis.Paths
{
	internal class PathHelper
	{
		public PathHelper(IPathConverter converter)
		{
			this.converter = converter;
		}

		public ICollection<FsEvent> ConvertLocalPaths(IEnumerable<FsEvent> unconvertedPathes, BaseNode node, DateTime time)
		{
			return this.ConvertLocalPaths<FsEvent>(unconvertedPathes, new FsEventPathProvider(), node, time);
		}

		public ICollection<FsEvent> ConvertLocalPaths(FsEvent unconvertedPathes, BaseNode node, DateTime time)
		{
			return this.ConvertLocalPaths<FsEvent>(unconvertedPathes, new FsEventPathProvider(), node, time);
		}

		public ICollection<AnalyzedEvent> ConvertLocalPaths(AnalyzedEvent e, BaseNode node)
		{
			ICollection<AnalyzedEvent> result = this.ConvertLocalPaths<AnalyzedEvent>(e, new AnalyzedEventPathProvider(), node, e.ExtEvent.Time);
			// Only Move events need the second pass; all other results are returned as they are.
			if (e.ChangeTypeValue != ChangeType.Move)
			{
				return result;
			}
			using (IEnumerator<AnalyzedEvent> enumerator = result.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					AnalyzedEvent analyzedEvent = enumerator.Current;
					MoveFileEvent moveFileEvent = analyzedEvent.ExtEvent as MoveFileEvent;
					// Each clone's ExtEvent is expected to be a MoveFileEvent. Its moved name
					// takes the first converted path, using the source event's time, and stays
					// unchanged when nothing converts.
					List<string> list = new List<string>(this.converter.ConvertLocalPaths(moveFileEvent.MovedObjectName, node, e.ExtEvent.Time));
					if (list.Count > 0)
					{
						moveFileEvent.MovedObjectName = list[0];
					}
				}
			}
			return result;
		}

		public ICollection<FileEvent> ConvertLocalPaths(FileEvent unconvertedPathes, BaseNode node)
		{
			return this.ConvertLocalPaths<FileEvent>(unconvertedPathes, new FileEventPathProvider(), node, unconvertedPathes.Time);
		}

		public ICollection<T> ConvertLocalPaths<T>(IEnumerable<T> entries, IPathProvider<T> provider, BaseNode node, DateTime time)
		{
			List<T> list = new List<T>();
			foreach (T entry in entries)
			{
				list.AddRange(this.ConvertLocalPaths<T>(entry, provider, node, time));
			}
			return list;
		}

		public ICollection<T> ConvertLocalPaths<T>(T entry, IPathProvider<T> provider, BaseNode node, DateTime time)
		{
			List<T> list = new List<T>();
			using (IEnumerator<string> enumerator = this.converter.ConvertLocalPaths(provider.GetPath(entry), node, time).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string path = enumerator.Current;
					// Cloning per path leaves the source entry untouched and keeps the results
					// independent of one another.
					T t = provider.Clone(entry);
					provider.SetPath(t, path);
					list.Add(t);
				}
			}
			return list;
		}

		private IPathConverter converter;
	}
}

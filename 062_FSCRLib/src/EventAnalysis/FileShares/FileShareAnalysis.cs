/*
 * Builds share change records from event logs and merges them with changes already found by other
 * means. PerformAnalysis groups the given changes by path and change type. For each change derived
 * from the logs, it copies who-data into matching given changes, writing the derived change out
 * only when no merge happened. Then it writes every given change through a filter chain and
 * flushes. The Output setter must be assigned before the analysis runs.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;
using EllaVan.Parsers;
using FSCRLib.EventAnalysis.Filters;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.Streams.Util.Readers;
using FSCRLib.ServerAnalysis;
namespace FSCRLib.EventAnalysis.FileShares
{
	/// <summary>
	/// Changes are equal when their change types match and the path comparer equates their paths;
	/// the hash XORs the two, so equal changes hash alike.
	/// </summary>
	internal class ByPathAndType : IEqualityComparer<FsEvent>
	{
		private FSObjectPathEqualityComparer pathComparer = new FSObjectPathEqualityComparer();
		public ByPathAndType()
		{
		}
		public bool Equals(FsEvent x, FsEvent y)
		{
			if (x.ChangeType != y.ChangeType)
			{
				return false;
			}
			return this.pathComparer.Equals (x.ObjectPath, y.ObjectPath);
		}
		public int GetHashCode(FsEvent fsEvent)
		{
			int pathHash = this.pathComparer.GetHashCode (fsEvent.ObjectPath);
			ChangeType changeType = fsEvent.ChangeType;
			return pathHash ^ changeType.GetHashCode ();
		}
	}
	internal class FileShareAnalysis
	{
		private IIdentityTranslator identityTranslator;
		private NameResolver nameResolver;
		private BaseNode node;
		private OutputConnector<FsEvent> output = new OutputConnector<FsEvent>();
		public FileShareAnalysis(IIdentityTranslator identityTranslator, NameResolver nameResolver, BaseNode node)
		{
			this.identityTranslator = identityTranslator;
			this.nameResolver = nameResolver;
			this.node = node;
		}
		public IOutputConveyer<FsEvent> Output
		{
			set
			{
				this.output.NextOutput = value;
			}
		}
		public void PerformAnalysis(ILogProvider logProvider, ICollection<FsEvent> events)
		{
			Dictionary<FsEvent, List<FsEvent>> dictionary = new Dictionary<FsEvent, List<FsEvent>>(new ByPathAndType());
			foreach (FsEvent fsEvent in events)
			{
				List <FsEvent > list = null;
				if (!dictionary.TryGetValue (fsEvent, out list))
				{
					list = new List<FsEvent>();
					dictionary [fsEvent] = list;
				}
				list.Add (fsEvent);
			}
			LogsToAnalyzedEvents source = new LogsToAnalyzedEvents(logProvider, this.identityTranslator, this.nameResolver, this.node);
			{
				IOutputConveyer<FsEvent> outputConveyer = this.CreateFilter().CreateOutputConveyer(this.output);
				foreach (AnalyzedEvent analyzedEvent in new ConveyerToReader<AnalyzedEvent>(source))
				{
					FsEvent change = analyzedEvent.ConvertToChange();
					bool merged = false;
					List<FsEvent> list2 = null;
					// With no matching group, an empty list skips the merge loop and the change is
					// written as new.
					if (!dictionary.TryGetValue(change, out list2))
					{
						list2 = new List<FsEvent>(0);
					}
					foreach (FsEvent fsEvent3 in list2)
					{
						// |= does not short-circuit, so every change in the group gets a merge
						// attempt even after one succeeds.
						merged |= this.MergeWhoData(change, fsEvent3);
					}
					if (!merged)
					{
						outputConveyer.Write(change);
					}
				}
				// Given changes are written after all log-derived ones, carrying any who-data
				// merged into them.
				foreach (FsEvent fsEvent4 in events)
				{
					outputConveyer.Write(fsEvent4);
				}
				outputConveyer.Flush();
			}
		}
		private IFilter<FsEvent> CreateFilter()
		{
			// Filters run in this order: split by user, then the three combiners, each given 1000.
			List<IFilter<FsEvent>> filters = new List<IFilter<FsEvent>>
			{
				new UserSplitter(), 
				new SplittedChangeCombiner(1000), 
				new ModifyCombiner3(1000), 
				new AddOrRemoveCombiner2(1000)
			};
			return new FilterChain<FsEvent>(filters);
		}
		/// <summary>
		/// For Add or Remove, who-data goes only into a target that has none yet. With two log
		/// changes for one path, the first fills the target and the second returns false and is
		/// written on its own.
		/// </summary>
		private bool MergeWhoData(FsEvent source, FsEvent target)
		{
			if (target.ChangeType == ChangeType.Modify)
			{
				return this.MergeModify (source, target);
			}
			if (target.WhoData.Count == 0)
			{
				foreach (WhoData whoData in source.WhoData)
				{
					target.WhoData.Add (whoData);
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Merges only when the target's first detail matches, by property name, one of the
		/// source's details. For example, a target whose first detail is Description takes the
		/// who-data of a log change that lists Description. The target needs at least one detail.
		/// </summary>
		private bool MergeModify(FsEvent source, FsEvent target)
		{
			HashSet20<FsDetail> hashSet = new HashSet20<FsDetail>(new FscPropByNameComparer());
			hashSet.Put(source.Details);
			FsDetail detail = target.Details[0];
			if (!hashSet.Contains(detail))
			{
				return false;
			}
			foreach (WhoData whoData in source.WhoData)
			{
				target.WhoData.Add(whoData);
			}
			return true;
		}
	}
}

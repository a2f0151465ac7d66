/*
 * Translates file paths between a server's local form and the UNC form of the shares it publishes.
 * For local-to-UNC conversion, the shares are reduced per node to a map from the node's local root
 * to its share. That map is built once and cached under a lock, and every root that nests the path
 * yields one UNC variant; the node's volume analyzer, when present, may expand one path into
 * several. For UNC-to-local conversion, the longest nesting share root wins and the rest of the
 * path is appended to that share's local root.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FSCRLib.DatabaseManagement;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.RDBEngineConstManagement;
using FSCRLib.ServerAnalysis;
using FSCRLib.ShareAnalysis;
using FSCRLib.Streams.Util;
using FSCRLib.VolumeManagement;

namespace FSCRLib.EventAnalysis.Paths
{
	public class PathConverter : IPathConverter
	{
		public PathConverter(IEnumerable<SharePath> sharePaths, INodeVolumeAnalyzerProvider invap)
		{
			// Field initializers have already run at this point, so sharePathCache exists before
			// ResetSharePaths locks and clears it.
			this.ResetSharePaths(sharePaths);
			this.volumeAnalyzerProvider = invap;
		}

		public void ResetSharePaths(IEnumerable<SharePath> sharePaths)
		{
			// The list is copied, so later changes to the caller's sequence are not seen. The
			// cache is then cleared because every cached map was built from the old list.
			this.sharePaths = new List<SharePath>(sharePaths);
			HashedBuffer<BaseNode, Dictionary<LocalPath, SharePath>> obj = this.sharePathCache;
			lock (obj)
			{
				this.sharePathCache.Clear();
			}
		}

		/// <summary>
		/// The time is not consulted; the call goes straight to the two-argument overload.
		/// </summary>
		public ICollection<string> ConvertLocalPaths(string unconvertedPath, BaseNode node, DateTime time)
		{
			return this.ConvertLocalPaths(unconvertedPath, node);
		}

		/// <summary>
		/// Returns the per-node map, building and storing it on first request. The lock covers both
		/// the lookup and the build, so two threads asking for the same node do not both push a
		/// map, and a concurrent reset cannot slip in between.
		/// </summary>
		private IDictionary<LocalPath, SharePath> GetMachedSharePathList(BaseNode server)
		{
			HashedBuffer<BaseNode, Dictionary<LocalPath, SharePath>> obj = this.sharePathCache;
			IDictionary<LocalPath, SharePath> result;
			lock (obj)
			{
				if (this.sharePathCache.Contains(server))
				{
					result = this.sharePathCache.Get(server);
				}
				else
				{
					Dictionary<LocalPath, SharePath> machedSharePathListImpl = this.GetMachedSharePathListImpl(server);
					this.sharePathCache.Push(server, machedSharePathListImpl);
					result = machedSharePathListImpl;
				}
			}
			return result;
		}

		/// <summary>
		/// Keeps only shares that have a local path on the given server. When two shares map to the
		/// same LocalPath key, the later share in the list replaces the earlier one.
		/// </summary>
		private Dictionary<LocalPath, SharePath> GetMachedSharePathListImpl(BaseNode server)
		{
			Dictionary<LocalPath, SharePath> dictionary = new Dictionary<LocalPath, SharePath>();
			foreach (SharePath sharePath in this.sharePaths)
			{
				LocalPath key = ShareHelper.SelectLocalPathByServer(ShareHelper.ConvertSharePathToLocal(sharePath, true, true), server);
				if (key != null)
				{
					dictionary[key] = sharePath;
				}
			}
			return dictionary;
		}

		public ICollection<string> ConvertLocalPaths(string unconvertedPath, BaseNode node)
		{
			IVolumesAnalyzer analyzer = this.volumeAnalyzerProvider.GetAnalyzer(node);
			List<string> list = new List<string>();
			// A share whose conversion throws is traced and skipped, so the remaining shares still
			// produce results. If no root nests the path, the returned list is empty.
			foreach (KeyValuePair<LocalPath, SharePath> keyValuePair in this.GetMachedSharePathList(node))
			{
				try
				{
					SharePath value = keyValuePair.Value;
					LocalPath key = keyValuePair.Key;
					if (key != null)
					{
						// Trailing slashes are stripped from both roots and from the path, so the
						// nesting check and the prefix replacement compare like with like:
						// C:\Data\ and C:\Data both become C:\Data.
						string localRoot = Funcs.RemoveTrailingSlash(key.PathOnServer);
						string uncRoot = Funcs.RemoveTrailingSlash(value.ConstructUncPath());
						string path = Funcs.RemoveTrailingSlash(unconvertedPath);
						if (analyzer != null)
						{
							// The analyzer may return several nested forms of the path, and each
							// one is converted through ReplaceCI with a count of 1, so a single
							// path can yield several UNC strings.
							foreach (string item in new List<string>(Funcs.RemoveTrailingSlash(analyzer.CheckPathNesting(localRoot, path))))
							{
								list.Add(Funcs.ReplaceCI(item, localRoot, uncRoot, 1));
							}
						}
						else if (ShareHelper.CheckDereferencedPathNesting(localRoot, path, false))
						{
							list.Add(Funcs.ReplaceCI(path, localRoot, uncRoot, 1));
						}
					}
				}
				catch (Exception e)
				{
					Tracer.TraceFormatInfo(TraceLevel.Level100, "PathConverter.ConvertLocalPaths, exception", new object[]
					{
						e
					});
				}
			}
			return list;
		}

		public string ConvertUncPaths(string unconvertedPath, BaseNode node)
		{
			// Each share's nesting test runs once per possible target the node has for it, so a
			// share with no target for the node is never considered.
			string bestUncPath = null;
			string localRoot = null;
			foreach (SharePath sharePath in this.sharePaths)
			{
				foreach (SharePath target in ShareHelper.FindPossibleShareTargetByNode(sharePath, node))
				{
					try
					{
						string uncPath = Funcs.RemoveTrailingSlash(sharePath.ConstructUncPath());
						// The strict length test keeps the most specific root: given \\srv\data
						// and \\srv\data\sub and the path \\srv\data\sub\a.txt, the second root
						// wins. Of two roots of equal length, the first one found stays.
						if (ShareHelper.CheckDereferencedPathNesting(uncPath, unconvertedPath, false) && (bestUncPath == null || bestUncPath.Length < uncPath.Length))
						{
							bestUncPath = uncPath;
							localRoot = Funcs.RemoveTrailingSlash(sharePath.ConstructLocalPath().PathOnServer);
						}
					}
					catch (Exception e)
					{
						Tracer.TraceFormatInfo(TraceLevel.Level100, "PathConverter.ConvertUncPaths, exception", new object[]
						{
							e
						});
					}
				}
			}
			if (bestUncPath != null)
			{
				// The text after the chosen UNC root is joined to that share's local root. A null
				// return means no share nested the path.
				return Funcs.Combine(localRoot, new string[]
				{
					unconvertedPath.Substring(bestUncPath.Length)
				});
			}
			return null;
		}

		/// <summary>
		/// For Rename and Move events, rewrites the first detail's NewVal. Candidates come from the
		/// volume analyzer or from the raw value, those nested under localPath have that root
		/// swapped for uncPath, and the results are joined with semicolons. If none convert, the
		/// candidates are joined unchanged; with no candidates at all, an NT path is replaced by
		/// the analyzer's DOS path when that is non-empty.
		/// </summary>
		private static void FixDetailNewVal(FsEvent ev, string uncPath, string localPath, VolumesMap volumesMap)
		{
			VolumesAnalyzer volumesAnalyzer = null;
			if (volumesMap != null)
			{
				volumesAnalyzer = new VolumesAnalyzer(volumesMap);
			}
			if (ev.ChangeType == ChangeType.Rename || ev.ChangeType == ChangeType.Move)
			{
				if (ev.Details != null && ev.Details.Count > 0)
				{
					string newVal = ev.Details[0].NewVal;
					List<string> candidates = new List<string>();
					List<string> converted = new List<string>();
					if (volumesAnalyzer != null)
					{
						candidates.AddRange(volumesAnalyzer.CheckPathNesting(localPath, newVal));
					}
					else
					{
						candidates.Add(newVal);
					}
					foreach (string candidate in candidates)
					{
						if (ShareHelper.CheckDereferencedPathNesting(localPath, candidate, false))
						{
							converted.Add(Funcs.ReplaceCI(candidate, localPath, uncPath, 1));
						}
					}
					if (converted.Count > 0)
					{
						newVal = PathConverter.EnumerateList(converted);
					}
					else if (candidates.Count > 0)
					{
						newVal = PathConverter.EnumerateList(candidates);
					}
					else if (volumesAnalyzer != null)
					{
						string dosPath = volumesAnalyzer.NtPathToDosPath(newVal);
						if (!string.IsNullOrEmpty(dosPath))
						{
							newVal = dosPath;
						}
					}
					ev.Details[0].NewVal = newVal;
				}
			}
		}

		/// <summary>
		/// Joins with semicolons and no trailing separator: [a, b] gives a;b, and an empty list
		/// gives an empty string.
		/// </summary>
		private static string EnumerateList(List<string> list)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < list.Count; i++)
			{
				stringBuilder.Append(list[i]);
				if (i < list.Count - 1)
				{
					stringBuilder.Append(";");
				}
			}
			return stringBuilder.ToString();
		}

		private IEnumerable<SharePath> sharePaths;

		private INodeVolumeAnalyzerProvider volumeAnalyzerProvider;

		/// <summary>
		/// Maps are cached per node, with nodes compared through NodeComparer3, and every access to
		/// the cache goes through a lock on this object.
		/// </summary>
		private HashedBuffer<BaseNode, Dictionary<LocalPath, SharePath>> sharePathCache = new HashedBuffer<BaseNode, Dictionary<LocalPath, SharePath>>(50, new NodeComparer3());

		private IEqualityComparer<string> equalityComparer = new FSObjectPathEqualityComparer();
	}
}

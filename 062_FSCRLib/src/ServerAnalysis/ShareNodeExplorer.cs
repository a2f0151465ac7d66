/*
 * Turns UNC paths into share records for a root node, gathering share info, DFS link targets and
 * cluster volume ownership for each path. UncPathsToSharePaths resolves a root node and drops
 * omitted paths, then hands each share path to CollectSharePathInfo. That method takes the lock on
 * visitedSharePaths and starts the recursive CollectSharePathInfo_NonThreadSafe. The recursive
 * step marks the path visited, walks its DFS links and may recurse into their storage targets,
 * then collects regular share info and cluster volume data. A path that was already visited is not
 * walked again; its links and local path are copied over from the first visit. Nodes come from one
 * shared NodeCache, and most failures go to the error listener instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.DirectoryServices.ActiveDirectory;

using FSCRLib.Impl;
using FSCRLib.TaskInfo;
using FSCRLib.ShareAnalysis;
using FSCRLib.Omits;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util;

namespace FSCRLib.ServerAnalysis
{
	/// <summary>	
	/// Data Reader
	/// </summary>
	internal class ShareNodeExplorer
	{
		/// <summary>
		/// Native Win32 error codes that share info collection does not report when the path's node
		/// already has share links; see CollectSharePathInfo_NonThreadSafe.
		/// </summary>
		private List<int> AdminOnlyShareErrors = new List<int>(new int[] { 2, 2310 });

		/// <summary>
		/// Native Win32 error codes from DFS link enumeration that are only traced at Level50 and
		/// never reported to the error listener.
		/// </summary>
		private List<int> DfsLinksEnumError = new List<int>(new int[] { 1168, 1722 });

		/// <summary>
		/// Root nodes registered through AddRootNode; NodeComparer3 decides which nodes count as
		/// the same.
		/// </summary>
		private HashSet20<BaseNode> RootNodes = new HashSet20<BaseNode>(new NodeComparer3());

		/// <summary>
		/// Every share path already collected in this explorer, checked to stop repeated or cyclic
		/// walks through DFS links; it is only read or changed while CollectSharePathInfo holds its
		/// lock.
		/// </summary>
		private HashSet20<SharePath> visitedSharePaths = new HashSet20<SharePath>(new SharePathComparer2(new NodeComparer3()));

		/// <summary>
		/// Builds or returns nodes by server name; the root node, DFS storage targets and cluster
		/// owners are all resolved through it.
		/// </summary>
		private NodeCache nodeCache;
		private IErrorListener errorListener;
		private OmitCollectList _omitCollectList;
		
		private INodeServerInfoProvider _serverInfoProvider;

		public ShareNodeExplorer(OmitCollectList omitCollectList, INodeInfoCollectorFactory nodeInfoCollectorFactory, INodeServerInfoProvider serverInfoProvider, IErrorListener errorListener)
		{
			_omitCollectList = omitCollectList;
			this.errorListener = errorListener;
			_serverInfoProvider = serverInfoProvider;
			nodeCache = new NodeCache(nodeInfoCollectorFactory, serverInfoProvider);
		}

		public static void ValidateRootNode(BaseNode rootNode)
		{
		}

		#region RootNodes part
		/// <summary>
		/// Registers a node once. A node equal under NodeComparer3 raises CloneException carrying
		/// the stored node, and nothing is added. The lock stops two threads from both passing the
		/// Contains check for the same node.
		/// </summary>
		public void AddRootNode(BaseNode node)
		{
			lock (RootNodes)
			{
                if (RootNodes.Contains(node))
                {
                    throw new CloneException(RootNodes.Get(node));
                }
                RootNodes.Put(node);
			}
		}

		#endregion

		#region Share paths new part

		/// <summary>
		/// Returns the distinct collected share paths under SharePathComparer1. A null rootNode is
		/// resolved from the first path's server and then reused for every later path, because the
		/// parameter itself is overwritten. Paths without a share part are skipped. So are shares
		/// left with neither a local path nor share links. A failure on one path is reported
		/// against its server part, and the loop goes on.
		/// </summary>
		public ICollection<SharePath> UncPathsToSharePaths(ICollection<string> uncPathCollection, BaseNode rootNode)
		{
			var SharePaths = new HashSet20<SharePath>(new SharePathComparer1());
			string uncPath = null;
			foreach (var pa in uncPathCollection)
			{
				uncPath = pa;
				var serverPart = ShareHelper.GetServerPart(uncPath);
				try
				{
					if (rootNode == null)
						rootNode = nodeCache.Collect(serverPart, _serverInfoProvider.GetCredentials(serverPart));
					// The omit check uses the root node's server name, which can differ from this
					// path's server part.
					if (_omitCollectList.IsMatch(rootNode.ServerData.ServerName, uncPath))
						continue;

					if (!string.IsNullOrEmpty(ShareHelper.GetSharePart(uncPath)))
					{
						SharePath sharePath = ConvertSharePath(uncPath, rootNode);
						if (ShareHasInfo(sharePath.Share))
                        {
							SharePaths.Put(sharePath);
						}
						else
						{
							Tracer.TraceFormatInfo("ShareNodeExplorer.UncPathsToSharePaths - Skip empty share {0}.", uncPath);
						}
					}
				}
				catch (Exception ex)
				{
					errorListener.Add(new Error(SeverityLevel.Error, serverPart, Funcs.CurrentCultureFormatter(Properties.Resources.SharedFolderError, new object[] { uncPath, ex.Message })));
					Tracer.TraceFormatInfo("ShareNodeExplorer.UncPathsToSharePaths - Can't add share. Path [{0}], ex: {1}.", uncPath, ex);
				}
			}
			return SharePaths.Keys;
		}

		/// <summary>
		/// LocalPath starts null and is set, if at all, during collection; ShareHasInfo later tests
		/// it.
		/// </summary>
		SharePath ConvertSharePath(string uncPath, BaseNode rootNode)
		{
			string serverName = ShareHelper.GetServerPart(uncPath);
			SharePath result = new SharePath(new ShareInfo(rootNode));

			result.Share.ServerName = serverName;
			result.Share.ShareName = ShareHelper.GetSharePart(uncPath);
			result.Share.LocalPath = null;
			result.PathOnShare = ShareHelper.GetPathPart(uncPath);

			CollectSharePathInfo(result, _serverInfoProvider.GetCredentials(serverName), errorListener);
			return result;
		}

		void CollectSharePathInfo(SharePath sharePath, NetworkCredential credentials, IErrorListener errorListener)
		{
			// Holding this lock for the whole run, including every recursive DFS hop, keeps the
			// visited set changed by one thread at a time.
			lock (visitedSharePaths)
			{
				var request = new ShareNodeRequest(credentials);
				// At the start the source path and the root are the same; CollectNodeDfsLinksData
				// rewrites them as it follows links.
				request.SourceUncPath = sharePath.ConstructUncPath();
				request.SharePathRoot = request.SourceUncPath;
				CollectSharePathInfo_NonThreadSafe(request, sharePath, errorListener);
			}
		}

		#region Collect DFS Links

		/// <summary>
		/// Enumerates the DFS links under the share and gathers each link's storages, with every
		/// call wrapped in HangingMethodWrapper with 30. If enumeration fails, dfsLinks stays empty
		/// and no links are added. The failure is reported unless it is a Win32Exception whose code
		/// is in DfsLinksEnumError.
		/// </summary>
		private void CollectNodeDfsLinksData(ShareNodeRequest request, SharePath sharePath, IErrorListener errorListener)
		{
			string targetUncPath = null;
            var dfsLinks = new List<DfsEnumInfo>();
			try
			{
                var hangThread = new HangingMethodWrapper(delegate {
                    dfsLinks = new List<DfsEnumInfo>(DfsHelper.EnumerateDfsLinks(sharePath.Share.ConstructUncPath()));
                }, 30);
                hangThread.Execute();
                
				foreach (var dfsLink in dfsLinks)
				{
					targetUncPath = dfsLink.EntryPath;
                    
					try
					{
                        // A storage lookup failure is reported for that link only; the link is
                        // still processed below with whatever storage it holds.
                        var hangThread1 = new HangingMethodWrapper(delegate
                        {
                            dfsLink.AddDfsStorage(DfsHelper.EnumerateDfsStorages(sharePath.Share.ConstructUncPath(), dfsLink));
                        }, 30);
                        hangThread1.Execute();
					}
					catch (Exception ex)
					{
						string message = Properties.Resources.DfsLinkError;
						Tracer.TraceFormatInfo(message, targetUncPath, ex);
						
						this.errorListener.Add(new Error(SeverityLevel.Error, sharePath.Share.ServerName, Funcs.CurrentCultureFormatter(message, new object[] { targetUncPath, ex.Message })));
					}
				
                }
			}
			catch (Exception ex)
			{
				string message = Properties.Resources.DfsLinkEnumError;

				TraceLevel traceLevel = TraceLevel.Level50;

				Win32Exception win32Ex = ex as Win32Exception;
				if (win32Ex == null || !DfsLinksEnumError.Contains(win32Ex.NativeErrorCode))
				{
					errorListener.Add(new Error(SeverityLevel.Error, sharePath.Share.ServerName, string.Format(message, sharePath.Share.ConstructUncPath(), ex.Message)));
					traceLevel = TraceLevel.DefaultLevel;
				}

				Tracer.TraceFormatInfo(traceLevel, message, sharePath.Share.ConstructUncPath(), ex);
			}

            // Each link is kept only if one of the two nesting checks between its path and
            // SharePathRoot holds; otherwise it is skipped entirely.
            foreach(var dfsLink in dfsLinks)
            {
    			ShareLink shareLink = new ShareLink(new SharePath(sharePath.Share));
    			shareLink.SharePath.PathOnShare = ShareHelper.GetPathPart(dfsLink.EntryPath);
    			shareLink.PossibleTargets.Clear();

    			ShareHelper.CheckDereferencedPathNesting(shareLink.SharePath.ConstructUncPath(), request.SharePathRoot, false);

    			var currentInnerRequest = new ShareNodeRequest(request.CredentialsRoot);

    			// With the root given first, a passing check rewrites SourceUncPath through
    			// DereferencePath and makes the link the new root. With the link given first, the
    			// request is carried over unchanged.
    			if (ShareHelper.CheckDereferencedPathNesting(request.SharePathRoot, shareLink.SharePath.ConstructUncPath(), false))
    			{
    				currentInnerRequest.SourceUncPath = ShareLink.DereferencePath(request.SharePathRoot, request.SourceUncPath, shareLink.SharePath.ConstructUncPath(), false);
    				currentInnerRequest.SharePathRoot = shareLink.SharePath.ConstructUncPath();
    			}
    			else
    			{
    				if (ShareHelper.CheckDereferencedPathNesting(shareLink.SharePath.ConstructUncPath(), request.SharePathRoot, false))
    				{
    					currentInnerRequest.SourceUncPath = request.SourceUncPath;
    					currentInnerRequest.SharePathRoot = request.SharePathRoot;
    				}
    				else
    					continue;
    			}

    			// With DoNotFollowDfsLinks set, a link is recorded only if it has a path on the
    			// share, and no targets are collected. Otherwise every link is recorded and its
    			// storages are walked.
    			if (_omitCollectList.DoNotFollowDfsLinks)
    			{
    				if (!string.IsNullOrEmpty(shareLink.SharePath.PathOnShare))
    				{
    					sharePath.Share.Node.ShareData.ShareLinks.Add(shareLink);
    				}
    			}
    			else
    			{
    				sharePath.Share.Node.ShareData.ShareLinks.Add(shareLink);

    				foreach (var dfsStorageInfo in dfsLink.Storage)
    				{
    					if (!_omitCollectList.IsMatch(dfsStorageInfo.ServerName, currentInnerRequest.SourceUncPath))
    					{
    						// Each storage whose server the omit list does not match becomes a
    						// possible target; it is also a current target only when its state has
    						// the ActiveTarget flag.
    						SharePath innerSharePath = new SharePath(new ShareInfo(nodeCache.Collect(dfsStorageInfo.ServerName, currentInnerRequest.CredentialsRoot)));
    						// autostring is built from the storage's server and share names, then
    						// split back into server, share and path parts.
    						string autostring = @"\\" + Funcs.Combine(dfsStorageInfo.ServerName, new string[] { dfsStorageInfo.ShareName });
    						innerSharePath.Share.ServerName = ShareHelper.GetServerPart(autostring);
    						innerSharePath.Share.ShareName = ShareHelper.GetSharePart(autostring);
    						innerSharePath.PathOnShare = ShareHelper.GetPathPart(autostring);

    						shareLink.PossibleTargets.Add(innerSharePath);
    						if ((dfsStorageInfo.State & DFS_STORAGE_STATE.ActiveTarget) > 0)
    						{
    							shareLink.CurrentTargets.Add(innerSharePath);
    							Tracer.TraceFormatInfo("ShareNodeExplorer.CollectShareNodes - DfsLinkName: {0}, ActiveTarget: {1}", shareLink.SharePath.ConstructUncPath(), autostring);
    						}
    						else
    							Tracer.TraceFormatInfo("ShareNodeExplorer.CollectShareNodes - DfsLinkName: {0}, Inactive DfsTarget: {1}", shareLink.SharePath.ConstructUncPath(), autostring);

    						// currentInnerRequest is shared by all storages of this link, so each
    						// later storage starts from the SharePathRoot left by the previous
    						// one.
    						currentInnerRequest.SharePathRoot = ShareLink.DereferencePath(shareLink.SharePath.ConstructUncPath(), autostring, currentInnerRequest.SharePathRoot, false);

    						// The recursion ends at paths already in visitedSharePaths, which are
    						// merged instead of walked.
    						CollectSharePathInfo_NonThreadSafe(currentInnerRequest, innerSharePath, errorListener);
    					}
    				}
                }
			}
        }

		#endregion

		#region Collect Cluster Information For Server Resources

		/// <summary>
		/// Acts only on cluster nodes. Where IsW2K3 is true, it first adds the share as a cluster
		/// resource, passing no credentials when the node is the WMI local host. A share with a
		/// local path then gets its volume path link. Any failure is reported under the share's
		/// server and does not propagate.
		/// </summary>
		private void CollectNodeClusterInfo(SharePath sharePath, NetworkCredential credentials, IErrorListener errorListener)
		{
			try
			{
				if (sharePath.Share.Node is ClusterNode)
				{
					ClusterNode cNode = (ClusterNode)sharePath.Share.Node;
					NetworkCredential creds = null;

					if (cNode.IsW2K3())
					{
						if (ServerHelper.CheckWmiLocalHost(cNode.ServerData.ServerName, credentials))
							creds = null;
						else
							creds = credentials;

						cNode.AddResource(sharePath.Share.ShareName, creds);
					}

					PathLink volumeResult = null;

					// LocalPath stays null unless share info collection filled it; in that case
					// nothing is added and only the trace below is written.
					if (sharePath.Share.LocalPath != null)
					{				
						volumeResult = CollectVolumeInfo(sharePath, credentials);
					}

					if (volumeResult != null)
					{
						cNode.VolumeData.PathLinks.Add(volumeResult);
					}
					else
						Tracer.TraceFormatInfo("ShareNodeExplorer.CollectNodeClusterInfo - Collect Volume Info Error! Folder {0}, Share {1}", sharePath.Share.LocalPath, sharePath.Share.ConstructUncPath());
				}
			}
			catch (Exception ex)
			{
				string message = Properties.Resources.ClusteredFileServerShareDiscoveryError;

				Tracer.TraceFormatInfo(message, sharePath.ConstructUncPath(), ex);
				this.errorListener.Add(new Error(SeverityLevel.Error, sharePath.Share.ServerName, string.Format(message, sharePath.ConstructUncPath(), ex.Message)));
			}
		}

		/// <summary>
		/// The path is marked visited before any collection, so a DFS walk that leads back to it
		/// takes the merge branch. DFS links must be collected before share info, because the error
		/// filter below reads the ShareLinks count. On a repeat visit, the stored copy's share and
		/// path links are merged into this path's node, and its PathOnShare and LocalPath are
		/// copied over.
		/// </summary>
		private void CollectSharePathInfo_NonThreadSafe(ShareNodeRequest request, SharePath sharePath, IErrorListener errorListener)
		{
			if (!visitedSharePaths.Contains(sharePath))
			{
				visitedSharePaths.Put(sharePath);
				CollectNodeDfsLinksData(request, sharePath, errorListener);

				try
				{
					HangingMethodWrapper wrappetThingy = new HangingMethodWrapper(delegate
					{
						// The server type decides whether CollectRegularShareInfo treats the
						// server as a Windows agent node.
						bool fisAgentNode = (_serverInfoProvider.GetServerType(sharePath.Share.ServerName, request.CredentialsRoot) == ServerType.Windows);
						ShareHelper.CollectRegularShareInfo(sharePath.Share, ShareType.Ipc, fisAgentNode, this.errorListener);
					}, 30);

					wrappetThingy.Execute();
				}
				catch (Exception ex)
				{
                    var win32Ex = ex as Win32Exception;
					// The error is suppressed only for a Win32Exception with a code in
					// AdminOnlyShareErrors on a node that already has share links; every other
					// failure is reported.
					if (win32Ex == null || !AdminOnlyShareErrors.Contains(win32Ex.NativeErrorCode) || sharePath.Share.Node.ShareData.ShareLinks.Count == 0)
					{
						string message = Properties.Resources.FileServerShareDiscoveryError;

						Tracer.TraceFormatInfo(message, sharePath.ConstructUncPath(), ex);
						this.errorListener.Add(new Error(SeverityLevel.Error, sharePath.Share.ServerName, string.Format(message, sharePath.ConstructUncPath(), ex.Message)));
					}
				}
				CollectNodeClusterInfo(sharePath, request.CredentialsRoot, errorListener);
			}
			else
			{
				SharePath prevsharePath = visitedSharePaths.Get(sharePath);
				MergeShareLinks(sharePath.Share.Node.ShareData.ShareLinks, prevsharePath.Share.Node.ShareData.ShareLinks);
				MergePathLinks(sharePath.Share.Node.VolumeData.PathLinks, prevsharePath.Share.Node.VolumeData.PathLinks);
				sharePath.PathOnShare = prevsharePath.PathOnShare;
                sharePath.Share.LocalPath = prevsharePath.Share.LocalPath;
			}
		}

		#endregion

		#region Collect Volume Info

		/// <summary>
		/// Maps the share's local path on the cluster node to the same path on each possible owner
		/// and on the current owner. The resource is looked up by NetBIOS name, or by share name
		/// where IsW2K3 is true. Returns null when no resource matches. It throws for a non-cluster
		/// node or a null LocalPath, which CollectNodeClusterInfo rules out before calling.
		/// </summary>
		private PathLink CollectVolumeInfo(SharePath sharePath, NetworkCredential credentials)
		{
			ClusterNode cNode = sharePath.Share.Node as ClusterNode;

			if (cNode == null)
				throw new ArgumentOutOfRangeException("ClusterNode expected but not found", sharePath.Share.Node.GetType(), null);

			if (sharePath.Share.LocalPath == null)
				throw new ArgumentOutOfRangeException("LocalPath is NULL for requered SharePath", null, null);
			
			ClusterResource cResource = null;
			Computer tComputer = null;
			PathLink pathLink = new PathLink(cNode);

			if (!cNode.IsW2K3())
			{
				cResource = cNode.GetResourceByName(cNode.ServerData.NetBiosName);
			}
			else
			{
				cResource = cNode.GetResourceByName(sharePath.Share.ShareName);
			}

			if (cResource != null)
			{
				pathLink.LocalPath.ServerName = cNode.ServerData.ServerName;
				pathLink.LocalPath.PathOnServer = sharePath.Share.LocalPath;

				foreach (var strCurrentOwner in cResource.PossibleOwners)
				{
					// An owner N in domain D gives the server name N.D, which is resolved through
					// the node cache.
					string serverName = Funcs.Formatter(@"{0}.{1}", strCurrentOwner, cNode.ServerData.DomainDnsName);
					LocalPath tPath = new LocalPath(nodeCache.Collect(serverName, credentials));
					tPath.ServerName = serverName;
					tPath.PathOnServer = sharePath.Share.LocalPath;
					pathLink.PossibleTargets.Add(tPath);
				}

				String strOwnerServerName = Funcs.Formatter(@"{0}.{1}", cResource.CurrentOwner, cNode.ServerData.DomainDnsName);
				tComputer = nodeCache.Collect(strOwnerServerName, credentials);
				pathLink.CurrentTarget = new LocalPath(tComputer);
				pathLink.CurrentTarget.ServerName = strOwnerServerName;
				pathLink.CurrentTarget.PathOnServer = sharePath.Share.LocalPath;
			}
			else
			{
				pathLink = null;
			}

			return pathLink;
		}
		#endregion

		#region Merge Links Ops

		/// <summary>
		/// Rebuilds targetList as the union of both lists with duplicates removed by comparer, in
		/// the order HashSet20 yields its Keys.
		/// </summary>
		private static void MergeAnyLinks<T>(ICollection<T> targetList, IEnumerable<T> additionalList, IEqualityComparer<T> comparer)
		{
			T value;

			var hashSet = new HashSet20<T>(comparer);
			hashSet.Put(targetList);
			hashSet.Put(additionalList);

			targetList.Clear();
			foreach (var nextValue in hashSet.Keys)
			{
				value = nextValue;
				targetList.Add(value);
			}
		}

		private static void MergeShareLinks(ICollection<ShareLink> targetList, IEnumerable<ShareLink> additionalList)
		{
			// Links are matched with NodeComparer2 here, while the visited set uses NodeComparer3.
			MergeAnyLinks<ShareLink>(targetList, additionalList, new ShareLinkComparer1(new SharePathComparer2(new NodeComparer2())));
		}

		private static void MergePathLinks(ICollection<PathLink> targetList, IEnumerable<PathLink> additionalList)
		{
			MergeAnyLinks<PathLink>(targetList, additionalList, new PathLinkComparer1(new LocalPathComparer2(new NodeComparer2())));
		}

		/// <summary>
		/// The share counts as having info when it has a local path or its node has at least one
		/// share link; UncPathsToSharePaths drops the rest.
		/// </summary>
		private static bool ShareHasInfo(ShareInfo share)
		{
			return ((!string.IsNullOrEmpty(share.LocalPath)) || (share.Node.ShareData.ShareLinks.Count > 0));
		}
		#endregion
		#endregion

		/// <summary>
		/// Carries the credentials, which stay fixed for the whole walk, plus SourceUncPath and
		/// SharePathRoot, which CollectNodeDfsLinksData rewrites at each hop.
		/// </summary>
		private sealed class ShareNodeRequest
		{
			private NetworkCredential credentialsRoot;
			private string sourceUncPath;
			private string sharePathRoot;

			public ShareNodeRequest(NetworkCredential credentialsRoot)
			{
				this.credentialsRoot = credentialsRoot;
			}

			public NetworkCredential CredentialsRoot
			{
				get { return credentialsRoot; }
			}

			public string SourceUncPath
			{
				get { return sourceUncPath; }
				set { sourceUncPath = value; }
			}

			public string SharePathRoot
			{
				get { return sharePathRoot; }
				set { sharePathRoot = value; }
			}
		}
	}
}

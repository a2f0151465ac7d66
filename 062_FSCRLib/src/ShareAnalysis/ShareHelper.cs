/*
 * Resolves CIFS and DFS paths to the nodes and local paths behind them, and gathers share and
 * volume data from file servers. String helpers split and compare UNC paths without regard to
 * case. SharePath values are chased through each node's ShareLinks by IntFindShareTarget, then
 * through each node's volume PathLinks by IntFindLocalTarget, and ConvertSharePathToLocal chains
 * the two stages so callers can ask which nodes hold data for a path. GetDfsEffectivePathList
 * widens an input set with the link paths found beneath it before such lookups. Scanning methods
 * fill ShareInfo objects from share enumeration and the remote registry, reporting per-share
 * failures to an error listener, while volume maps are gathered locally or over WMI and kept in
 * XML files named after the server.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Net;
using System.Security.AccessControl;

using Microsoft.Win32;

using FSAIntegration;

using FSCRLib.Properties;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util;
using FSCRLib.VolumeManagement;


namespace FSCRLib.ShareAnalysis
{
   /// <summary>
   /// Provide general methods for the work with CIFS shares.
   /// </summary>
   public static class ShareHelper
   {
      #region Path Comparison

      /// <summary>
      /// Checks that subPath path is nested to superPath path.
      /// </summary>
      public static bool CheckDereferencedPathNesting( string superPath, string subPath, bool strict )
      {
         // Delegates with the backslash as separator, the one UNC and Windows local paths use.
         return CheckDereferencedPathNesting( superPath, subPath, '\\', strict );
      }


      /// <summary>
      /// Checks that subPath path is nested to superPath path.
      /// </summary>
      public static bool CheckDereferencedPathNesting( string superPath, string subPath, char separator, bool strict )
      {
         // Null or empty input on either side counts as not nested, even when strict is false.
         if( string.IsNullOrEmpty( superPath ) || string.IsNullOrEmpty( subPath ) )
            return false;

         // Trailing separators are stripped so that \\srv\share\ and \\srv\share compare alike.
         superPath = Funcs.RemoveTrailingSlash( superPath, separator );
         subPath = Funcs.RemoveTrailingSlash( subPath );

         // A prefix match alone is not enough, because \\s\a is also a prefix of \\s\ab; the test
         // below decides the real nesting.
         if( subPath.StartsWith( superPath, StringComparison.OrdinalIgnoreCase ) )
         {
            // Since && binds tighter than ||, this reads as (not strict and equal) or (longer and
            // a separator right after the prefix). Example: super \\s\a has 5 characters and sub
            // \\s\a\b has a backslash at index 5, so it is nested; sub \\s\ab has 'b' there, so it
            // is not. Equal paths count only when strict is false.
            if( !strict && string.Equals( superPath, subPath, StringComparison.OrdinalIgnoreCase ) ||
                subPath.Length > superPath.Length && subPath[superPath.Length] == separator )
            {
               return true;
            }
         }

         return false;
      }


      /// <summary>
      /// Checks that both file paths are equal.
      /// </summary>
      public static bool CheckDereferencedPathEquality( string firstPath, string secondPath )
      {
         // Unlike the nesting check, empty strings are still compared; only null yields false.
         if( firstPath == null || secondPath == null )
            return false;

         // After trailing slashes are removed the comparison ignores case, so \\SRV\Share\ equals
         // \\srv\share.
         firstPath = Funcs.RemoveTrailingSlash( firstPath );
         secondPath = Funcs.RemoveTrailingSlash( secondPath );

         return StringComparer.OrdinalIgnoreCase.Equals( firstPath, secondPath );
      }

      #endregion


      #region Path Parsing

      /// <summary>
      /// Convert \\Srv\Share\Folder\File to Srv.
      /// </summary>
      public static string GetServerPart( string sharePath )
      {
         if( string.IsNullOrEmpty( sharePath ) )
            return string.Empty;

         // Leading and trailing backslashes are trimmed before splitting, so \\Srv\Share\Folder
         // yields {Srv, Share, Folder}. A string with no backslash comes back whole as the server
         // part.
         string[] pathParts = sharePath.Trim( new[] { '\\' } ).Split( new[] { '\\' } );
         // String.Split returns at least one element, so this branch is taken for every non-empty
         // input; an input made only of backslashes gives an empty first element.
         if( pathParts.Length > 0 )
            return pathParts[0];

         return string.Empty;
      }


      /// <summary>
      /// Convert \\Srv\Share\Folder\File to Share.
      /// </summary>
      public static string GetSharePart( string sharePath )
      {
         if( string.IsNullOrEmpty( sharePath ) )
            return string.Empty;

         string[] pathParts = sharePath.Trim( new[] { '\\' } ).Split( new[] { '\\' } );
         // Input that names only a server, such as \\Srv, has one part and yields an empty string;
         // RemoveNestedPaths and ContainsSingleServerName rely on this to spot server-only
         // entries.
         if( pathParts.Length > 1 )
            return pathParts[1];

         return string.Empty;
      }


      /// <summary>
      /// Convert \\Srv\Share\Folder\File to Folder\File.
      /// </summary>
      public static string GetPathPart( string sharePath )
      {
         if( string.IsNullOrEmpty( sharePath ) )
            return string.Empty;

         // Rebuilds the \\Srv\Share prefix from the input's own parts, so its casing matches,
         // removes it and trims the separators. Example: \\Srv\Share\Folder\File gives
         // Folder\File, and \\Srv\Share gives an empty string.
         return sharePath.Replace( Funcs.Combine( @"\\" + GetServerPart( sharePath ), GetSharePart( sharePath ) ), string.Empty ).Trim( new[] { '\\' } );
      }


      /// <summary>
      /// Convert \\Srv\Share\Folder\File to Share\Folder\File.
      /// </summary>
      public static string GetSharePathPart( string sharePath )
      {
         if( string.IsNullOrEmpty( sharePath ) )
            return string.Empty;

         // The share name and the remaining path are joined through Funcs.Combine. Example:
         // \\Srv\Share\Folder gives Share and Folder as the two parts.
         return Funcs.Combine( GetSharePart( sharePath ), GetPathPart( sharePath ) );
      }

      /// <summary>
      /// Finds the ShareInfo for the path's share among the node's share data, matching share names
      /// without regard to case and taking the first match. Returns null when either argument is
      /// null or no name matches. Throws ArgumentException when NodeComparer3 finds that the node
      /// is not the one the path's share belongs to.
      /// </summary>
      public static ShareInfo GetShareInfoBySharePath( BaseNode shareNode, SharePath sharePath )
      {
         ShareInfo result = null;

         if( shareNode == null || sharePath == null )
            return result;

         if( !new NodeComparer3().Equals( shareNode, sharePath.Share.Node ) )
            throw new ArgumentException( "The server " + shareNode.ServerData.ServerName + " does not match the server " + sharePath.Share.ServerName );

         foreach( ShareInfo shareInfo in shareNode.ShareData.Info )
         {
            if( StringComparer.OrdinalIgnoreCase.Equals( shareInfo.ShareName, sharePath.Share.ShareName ) )
            {
               result = shareInfo;
               break;
            }
         }

         return result;
      }

      #endregion


      #region Share Links

      /// <summary>
      /// Scans the end path to search the possible DFS links that they may
      /// refer to this path.
      /// </summary>
      public static ICollection<SharePath> FindLinksInPaths( IEnumerable<SharePath> sharePaths )
      {
         // A null collection throws here, whereas several helpers below return an empty result for
         // null.
         if( sharePaths == null )
            throw new ArgumentNullException( "sharePaths" );

         // Results for every input go into one set keyed by SharePathComparer2 over NodeComparer3,
         // so a link reached from several inputs appears once.
         HashSet20<SharePath> result = new HashSet20<SharePath>( new SharePathComparer2( new NodeComparer3() ) );

         foreach( SharePath sharePath in sharePaths )
            result.Put( FindLinksInPaths( sharePath ) );

         return result.Keys;
      }


      /// <summary>
      /// Scans the end path to search the possible DFS links that they may
      /// refer to this path.
      /// </summary>
      /// <param name="sharePath">Path to the share that will be scanned</param>
      public static IEnumerable<SharePath> FindLinksInPaths( SharePath sharePath )
      {
         if( sharePath == null )
            throw new ArgumentNullException( "sharePath" );


         // The visited set tracks the targets on the current recursion chain only; each top-level
         // call starts with an empty one.
         HashSet20<SharePath> visited = new HashSet20<SharePath>( new SharePathComparer2( new NodeComparer3() ) );

         return IntFindLinksInPaths( sharePath, visited );
      }


      /// <summary>
      /// Collects the paths of the ShareLinks that GetShareLinksBelowSharePath reports under
      /// content on content's node, then follows each link's possible targets and maps every link
      /// found beneath a target back into this namespace with ShareLink.ReferencePath. Results are
      /// deduplicated through SharePathComparer2.
      /// </summary>
      private static IEnumerable<SharePath> IntFindLinksInPaths(
         SharePath content,
         HashSet20<SharePath> visited )
      {
         if( content == null )
            throw new ArgumentNullException( "content" );

         HashSet20<SharePath> result = new HashSet20<SharePath>( new SharePathComparer2( new NodeComparer3() ) );

         BaseNode shareNode = content.Share.Node;
         // A share without a node has no link data, so nothing is found for it.
         if( shareNode == null )
            return result.Keys;

         foreach( ShareLink shareLink in GetShareLinksBelowSharePath( shareNode.ShareData.ShareLinks, content ) )
         {
            result.Put( shareLink.SharePath );
            foreach( SharePath possibleTarget in shareLink.PossibleTargets )
            {
               // Avoiding recursion 
               // FolderA -> PathB ( ShareA )
               // FolderA\FolderB -> Path1, Path2 ... PathN ( ShareB ), where Path1 is ShareA\FolderA\FolderB
               if( !visited.Contains( possibleTarget ) )
               {
                  // The target is marked before descending and unmarked afterwards. It is thus
                  // blocked only while on the current chain, so cycles like the one described
                  // above end, while the same target reached through a separate branch is still
                  // explored.
                  visited.Put( possibleTarget );
                  foreach( SharePath linkPath in IntFindLinksInPaths( possibleTarget, visited ) )
                     result.Put( shareLink.ReferencePath( linkPath, false ) );
                  visited.Remove( possibleTarget );
               }
            }
         }

         return result.Keys;
      }


      /// <summary>
      /// Gets a collection of ShareLink objects whose SharePath is nested
      /// by the specified SharePath.
      /// </summary>
      public static ICollection<ShareLink> GetShareLinksAboveSharePath( IEnumerable<ShareLink> shareLinks, SharePath sharePath )
      {
         // A null link list or path gives an empty list rather than an exception.
         List<ShareLink> result = new List<ShareLink>();
         if( shareLinks == null || sharePath == null )
            return result;

         foreach( ShareLink shareLink in shareLinks )
         {
            // The argument order is the reverse of GetShareLinksBelowSharePath: here the link's
            // path is the outer path, and strict is false.
            if( shareLink.SharePath.CheckNesting( sharePath, false ) )
               result.Add( shareLink );
         }
         return result;
      }


      /// <summary>
      /// Gets a collection of ShareLink objects whose SharePaths nested
      /// by the specified SharePath.
      /// </summary>
      public static ICollection<ShareLink> GetShareLinksBelowSharePath( IEnumerable<ShareLink> shareLinks, SharePath sharePath )
      {
         List<ShareLink> result = new List<ShareLink>();
         if( shareLinks == null || sharePath == null )
            return result;

         foreach( ShareLink shareLink in shareLinks )
         {
            // Here the given path is the outer path and the link's path the inner one, with strict
            // set to true.
            if( sharePath.CheckNesting( shareLink.SharePath, true ) )
               result.Add( shareLink );
         }
         return result;
      }
      #endregion


      #region FindShareSubPathsByNode

      public static ICollection<SharePath> FindCurrentShareSubPathsByNode( IEnumerable<SharePath> sharePaths, BaseNode node )
      {
         // Both flags true restrict dereferencing at share level and local level to the current
         // targets.
         return IntFindShareSubPathsByNode( sharePaths, node, true, true );
      }


      public static ICollection<SharePath> FindPossibleShareSubPathsByNode( IEnumerable<SharePath> sharePaths, BaseNode node )
      {
         // Both flags false let every possible target at both levels take part.
         return IntFindShareSubPathsByNode( sharePaths, node, false, false );
      }


      /// <summary>
      /// Resolves every effective path to local paths and keeps the share path, not the local path,
      /// when one of its local paths lies on node. The set adds each share path once, however many
      /// of its local paths match.
      /// </summary>
      private static ICollection<SharePath> IntFindShareSubPathsByNode(
         IEnumerable<SharePath> sharePaths,
         BaseNode node,
         bool onlyCurrentShareTarget,
         bool onlyCurrentLocalTarget )
      {
         HashSet20<SharePath> result = new HashSet20<SharePath>( new SharePathComparer2( new NodeComparer3() ) );

         // The effective list also holds the link paths found below the inputs, so links under a
         // share are checked too.
         IEnumerable<SharePath> effectivePaths = GetDfsEffectivePathList( sharePaths );

         foreach( SharePath pSharePath in effectivePaths )
            foreach( LocalPath pLocalPath in ConvertSharePathToLocal( pSharePath, onlyCurrentShareTarget, onlyCurrentLocalTarget ) )
            {
               if( new NodeComparer3().Equals( pLocalPath.Node, node ) )
                  result.Put( pSharePath );
            }

         return result.Keys;
      }
      #endregion


      #region Nodes by Path

      /// <summary>
      /// Scans paths to. Looks up any share objects on these paths. Select nodes that refer
      /// to these share objects.
      /// </summary>
      public static HashSet20<BaseNode> FindReplicatedStorage( IEnumerable<SharePath> sharePaths )
      {
         // Returns only nodes from paths that resolve to more than one possible node.
         HashSet20<BaseNode> result = new HashSet20<BaseNode>( new NodeComparer3() );
         foreach( SharePath sharePath in GetDfsEffectivePathList( sharePaths ) )
         {
            // we add only share nodes form DFSs because each path from sharePaths collection already contains a node
            // from share targets ( only after BuildDFSs stage )
            // this code provides support of case when share exists on one server, after BuildDFSs we have SharePath 
            // with another server name  ( from DFS ). To be able to archive security log from both servers we should
            // use possible nodes instead of current ( original from NetShareEnum and after DFS link processing )
            HashSet20<BaseNode> possibleNodes = GetPossibleSecurityLogNodes( new[] { sharePath } );
            // Example: a path whose possible targets sit on two servers gives a count of 2 and
            // both nodes are added; a path served by a single node adds nothing.
            if( possibleNodes.Count > 1 )
               result.Put( possibleNodes.Keys );
         }
         return result;
      }


      /// <summary>
      /// Looks for the servers whose security logs may store events about file server paths using DFS shares if any.
      /// </summary>
      public static HashSet20<BaseNode> GetPossibleSecurityLogNodes( IEnumerable<SharePath> sharePaths )
      {
         HashSet20<BaseNode> result = new HashSet20<BaseNode>( new NodeComparer3() );
         // Only the keys of the node-to-paths map are kept; the per-node path lists are dropped.
         result.Put( IntGetSecurityLogNodes( sharePaths, false, false ).Keys );
         return result;
      }


      /// <summary>
      /// Looks for the servers whose security logs may store events about file server paths using the current DFS shares if any.
      /// </summary>
      public static HashSet20<BaseNode> GetCurrentSecurityLogNodes( IEnumerable<SharePath> sharePaths )
      {
         HashSet20<BaseNode> result = new HashSet20<BaseNode>( new NodeComparer3() );
         result.Put( IntGetSecurityLogNodes( sharePaths, true, true ).Keys );
         return result;
      }

      // Extended versions of previous functions
      public static Dictionary<BaseNode, ICollection<SharePath>> GetPossibleSecurityLogNodes2( IEnumerable<SharePath> sharePaths )
      {
         // Returns the map from each node to the share paths that reach it instead of just the
         // node set.
         return 
            IntGetSecurityLogNodes( sharePaths, false, false );
      }


      public static Dictionary<BaseNode, ICollection<SharePath>> GetCurrentSecurityLogNodes2( IEnumerable<SharePath> sharePaths )
      {
         // Same map, but only current share and local targets are followed.
         return 
            IntGetSecurityLogNodes( sharePaths, true, true );
      }


      /// <summary>
      /// Groups effective share paths by the node holding their local targets, skipping null nodes
      /// and those CanUseNodeAsSecurityLogOwner rejects. A path is appended once per local path
      /// that lands on a node, and the lists are plain Lists, so a node's list can hold the same
      /// SharePath more than once.
      /// </summary>
      private static Dictionary<BaseNode, ICollection<SharePath>> IntGetSecurityLogNodes(
         IEnumerable<SharePath> sharePaths,
         bool onlyCurrentShareTarget,
         bool onlyCurrentLocalTarget )
      {
         // Keying by NodeComparer3 makes nodes it treats as equal share a single list.
         Dictionary<BaseNode, ICollection<SharePath>> result = new Dictionary<BaseNode, ICollection<SharePath>>( new NodeComparer3() );

         IEnumerable<SharePath> effectivePaths = GetDfsEffectivePathList( sharePaths );

         foreach( SharePath pSharePath in effectivePaths )
            foreach( LocalPath pLocalPath in ConvertSharePathToLocal( pSharePath, onlyCurrentShareTarget, onlyCurrentLocalTarget ) )
            {
               BaseNode node = pLocalPath.Node;
               if( node == null || !CanUseNodeAsSecurityLogOwner( node ) )
                  continue;

               // A failure while adding is traced and that node skipped, so one bad entry does not
               // stop the scan.
               try
               {
                  ICollection<SharePath> sharePathCollection;
                  if( !result.TryGetValue( node, out sharePathCollection ) )
                  {
                     sharePathCollection = new List<SharePath>();
                     result[node] = sharePathCollection;
                  }
                  sharePathCollection.Add( pSharePath );
               }
               catch( Exception )
               {
                  Tracer.TraceFormatInfo( "Failed to add the node '{0}'.", node.ServerData.ServerName );
               }
            }

         return result;
      }


      private static bool CanUseNodeAsSecurityLogOwner( BaseNode node )
      {
         // A node qualifies only when its server name differs, ignoring case, from its domain DNS
         // name and it is not a ClusterNode.
         return StringComparer.OrdinalIgnoreCase.Equals( node.ServerData.ServerName, node.ServerData.DomainDnsName ) == false &&
                node as ClusterNode == null;
      }

      #endregion


      #region FindShareTargetByNode

      /// <summary>
      /// Looks for the shares that use the specified node as local path.
      /// </summary>
      public static ICollection<SharePath> FindCurrentShareTargetByNode( SharePath sharePath, BaseNode node )
      {
         // Both flags true limit dereferencing to current targets; strict is false.
         return FindShareTargetByNode( sharePath, node, true, true, false );
      }



      /// <summary>
      /// Searches for the shares that use the specified node as local path.
      /// </summary>
      public static ICollection<SharePath> FindPossibleShareTargetByNode( SharePath sharePath, BaseNode node )
      {
         // Both flags false let every possible target take part; strict is false.
         return FindShareTargetByNode( sharePath, node, false, false, false );
      }


      /// <summary>
      /// Two stages: share links are dereferenced to end share paths, then each end path's local
      /// form is dereferenced through volume links. An end share path is kept when any of its local
      /// targets lies on node. Unlike ConvertSharePathToLocal, the share paths are returned, not
      /// the local paths.
      /// </summary>
      public static ICollection<SharePath> FindShareTargetByNode(
         SharePath sharePath,
         BaseNode node,
         bool onlyCurrentShareTarget,
         bool onlyCurrentLocalTarget,
         bool strict )
      {
         HashSet20<SharePath> result = new HashSet20<SharePath>( new SharePathComparer2( new NodeComparer3() ) );

         foreach( SharePath pSharePath in FindShareTarget( sharePath, onlyCurrentShareTarget, strict ) )
         {
            foreach( LocalPath pLocalPath in FindLocalTarget( pSharePath.ConstructLocalPath(), onlyCurrentLocalTarget, strict ) )
            {
               if( new NodeComparer3().Equals( pLocalPath.Node, node ) )
                  result.Put( pSharePath );
            }
         }

         return result.Keys;
      }


      /// <summary>
      /// Looks for paths in which sharePath will be contained. In case of the DFS-link the path in SharePath parameter will be returned.
      /// </summary>
      public static ICollection<SharePath> FindShareTarget( SharePath sharePath, bool onlyCurrentShareTarget, bool strict )
      {
         // Starts a chain holding only the input path. Each chain IntFindShareTarget returns ends
         // at a final target, and that last element is the result. When no link applies, the chain
         // comes back unchanged and the input itself is returned.
         HashSet20<SharePath> result = new HashSet20<SharePath>( new SharePathComparer2( new NodeComparer3() ) );

         PathAggregator<SharePath> pathAggregator = new PathAggregator<SharePath>( new SharePathComparer2( new NodeComparer3() ) );
         pathAggregator.Aggregator.Add( sharePath );

         foreach( PathAggregator<SharePath> pa in IntFindShareTarget( pathAggregator, onlyCurrentShareTarget, strict ) )
         {
            if( pa.Aggregator.Count > 0 )
               result.Put( pa.Aggregator[pa.Aggregator.Count - 1] );
         }

         return result.Keys;
      }


      /// <summary>
      /// Check if the specified DFS-link should be examined.
      /// </summary>
      private static bool DereferencedBySuperPath( SharePath sp, ShareLink sl, bool strict )
      {
         // Ticket #8-3127
         return sl.SharePath.CheckNesting( sp, strict ) && sl.PossibleTargets.Count == 0;
      }

      /// <summary>
      /// Examines DFS-links and deferences the DFS-path recursively.
      /// </summary>
      private static IEnumerable<PathAggregator<SharePath>> IntFindShareTarget( PathAggregator<SharePath> paths, bool onlyCurrentShareTarget, bool strict )
      {
         // Depth-first walk over a chain: takes its last path, scans that node's links in
         // ShareLinkComparer2 order, and uses the first link whose DereferencePath yields
         // anything. Each new reference not already on the chain is appended to a copy and
         // resolved recursively. Returns every chain that ends where no further link applies.
         List<PathAggregator<SharePath>> dereferencedPaths = new List<PathAggregator<SharePath>>();
         // An empty chain has nothing to dereference and produces no result.
         if( paths.Aggregator == null || paths.Aggregator.Count == 0 )
            return dereferencedPaths;

         // A null path or share leaves node null, so the loop is skipped and the chain is returned
         // as it is.
         SharePath sharePath = paths.Aggregator[paths.Aggregator.Count - 1];
         BaseNode node = null;
         if( sharePath != null )
         {
            if( sharePath.Share != null )
            {
               node = sharePath.Share.Node;
            }
         }

         bool deref;
         PathAggregator<SharePath> paToDereference;
         bool reference = false; // Were we referenced from some ShareLink?
         bool dereferenced = false;
         deref = false;

         if( node != null )
         {
            List<ShareLink> sls = new List<ShareLink>( node.ShareData.ShareLinks );
            // The loop stops after the first link that yields references, so the sort order
            // decides which link wins when several match.
            sls.Sort( new ShareLinkComparer2() );
            foreach( ShareLink sl in sls )
            {
               if( sl != null )
               {
                  // DereferencedBySuperPath is true when this link's path encloses the current
                  // path and the link has no possible targets. Scanning then stops, and the final
                  // check drops this chain, so it yields no target at all.
                  deref = DereferencedBySuperPath( sharePath, sl, strict );
                  if( deref )
                     break;
                  foreach( SharePath referencePath in sl.DereferencePath( sharePath, onlyCurrentShareTarget, strict ) )
                  {
                     dereferenced = true;
                     // A reference already on the chain means a loop. Instead of recursing, the
                     // flag is set so the current chain is itself returned as a result.
                     if( !paths.ContainsKey( referencePath ) )
                     {
                        paToDereference = new PathAggregator<SharePath>( new SharePathComparer2( new NodeComparer3() ) );
                        // Each branch gets its own copy of the chain, so sibling branches never
                        // append to a shared list.
                        paToDereference.Aggregator.AddRange( paths.Aggregator );
                        paToDereference.Aggregator.Add( referencePath );
                        dereferencedPaths.AddRange( IntFindShareTarget( paToDereference, onlyCurrentShareTarget, strict ) );
                     }
                     else
                     {
                        reference = true;
                     }
                  }
                  // Later links are ignored once one link has produced references.
                  if( dereferenced )
                     break;
               }
            }
         }

         // The chain is kept as a result when nothing below it was found or a loop was seen,
         // unless a target-less enclosing link was met. Example: link A to B, with no link at B.
         // Calling on [A] recurses into [A,B], which returns [[A,B]]; the count is 1 and there is
         // no loop, so [A] is not added and FindShareTarget returns B.
         if( !deref && ( dereferencedPaths.Count == 0 || reference ) )
         {
            dereferencedPaths.Add( paths );
         }

         return dereferencedPaths;
      }


      /// <summary>
      /// Searches for the end local path by link path.
      /// </summary>
      public static IEnumerable<LocalPath> FindLocalTarget(
         LocalPath localPath,
         bool onlyCurrentLocalTarget,
         bool strict )
      {
         // Results go into a plain list, so two chains ending at equal local paths give
         // duplicates.
         List<LocalPath> result = new List<LocalPath>();

         // Same scheme as FindShareTarget: the chain starts with the input, and the last element
         // of each returned chain is a final local target.
         PathAggregator<LocalPath> pathAggregator = new PathAggregator<LocalPath>( new LocalPathComparer2( new NodeComparer3() ) );
         pathAggregator.Aggregator.Add( localPath );

         foreach( PathAggregator<LocalPath> pa in IntFindLocalTarget( pathAggregator, onlyCurrentLocalTarget, strict ) )
         {
            if( pa.Aggregator.Count > 0 )
               result.Add( pa.Aggregator[pa.Aggregator.Count - 1] );
         }

         return result;
      }


      /// <summary>
      /// Examines volume links and dererences the volume path recursively.
      /// </summary>
      private static IEnumerable<PathAggregator<LocalPath>> IntFindLocalTarget( 
         PathAggregator<LocalPath> paths, bool onlyCurrentLocalTarget, bool strict )
      {
         // Works like IntFindShareTarget, with these differences: every PathLink of the node is
         // consulted in stored order, none stops the scan, and there is no check for links without
         // targets.
         List<PathAggregator<LocalPath>> dereferencedPaths = new List<PathAggregator<LocalPath>>();
         if( paths.Aggregator == null || paths.Aggregator.Count == 0 )
            return dereferencedPaths;

         LocalPath localPath = paths.Aggregator[paths.Aggregator.Count - 1];
         BaseNode node = null;
         if( localPath != null )
         {
            node = localPath.Node;
         }

         PathAggregator<LocalPath> paToDereference;
         bool reference = false; // Were we referenced from some PathLink?

         if( node != null )
         {
            // A path matched by several links branches into each of them, and all resulting chains
            // are returned.
            foreach( PathLink pathLink in node.VolumeData.PathLinks )
            {
               if( pathLink != null )
               {
                  foreach( LocalPath referencePath in pathLink.DereferencePath( localPath, onlyCurrentLocalTarget, strict ) )
                  {
                     // A reference already on the chain marks a loop; the current chain is then
                     // returned instead of recursing.
                     if( !paths.ContainsKey( referencePath ) )
                     {
                        paToDereference = new PathAggregator<LocalPath>( new LocalPathComparer2( new NodeComparer3() ) );
                        paToDereference.Aggregator.AddRange( paths.Aggregator );
                        paToDereference.Aggregator.Add( referencePath );
                        dereferencedPaths.AddRange( IntFindLocalTarget( paToDereference, onlyCurrentLocalTarget, strict ) );
                     }
                     else
                     {
                        reference = true;
                     }
                  }
               }
            }
         }

         // With no deeper chain found, or a loop seen, the current chain is the result, so a path
         // with no volume links resolves to itself.
         if( dereferencedPaths.Count == 0 || reference )
         {
            dereferencedPaths.Add( paths );
         }

         return dereferencedPaths;
      }

      #endregion


      #region Path Conversion

      public static ICollection<LocalPath> ConvertSharePathToLocal( SharePath sharePath, BaseNode node )
      {
         // strict is false here.
         return ConvertSharePathToLocal( sharePath, node, false );
      }


      public static ICollection<LocalPath> ConvertSharePathToLocal( SharePath sharePath, BaseNode node, bool strict )
      {
         // Every possible share and local target is followed, and only local paths on node are
         // kept; the set removes duplicates.
         HashSet20<LocalPath> result = new HashSet20<LocalPath>( new LocalPathComparer2( new NodeComparer3() ) );

         foreach( LocalPath pLocalPath in ConvertSharePathToLocal( sharePath, false, false, strict ) )
         {
            if( new NodeComparer3().Equals( pLocalPath.Node, node ) )
               result.Put( pLocalPath );
         }

         return result.Keys;
      }


      public static IEnumerable<LocalPath> ConvertSharePathToLocal( SharePath sharePath, bool onlyCurrentShareTarget, bool onlyCurrentLocalTarget )
      {
         // strict is false here.
         return ConvertSharePathToLocal( sharePath, onlyCurrentShareTarget, onlyCurrentLocalTarget, false );
      }


      /// <summary>
      /// The share stage gives end share paths; each is turned into a local path with
      /// ConstructLocalPath and run through the volume stage. The flat list can repeat a local path
      /// when two share targets resolve to it.
      /// </summary>
      public static IEnumerable<LocalPath> ConvertSharePathToLocal(
         SharePath sharePath,
         bool onlyCurrentShareTarget,
         bool onlyCurrentLocalTarget,
         bool strict )
      {
         List<LocalPath> result = new List<LocalPath>();

         foreach( SharePath pSharePath in FindShareTarget( sharePath, onlyCurrentShareTarget, strict ) )
            result.AddRange( FindLocalTarget( pSharePath.ConstructLocalPath(), onlyCurrentLocalTarget, strict ) );

         return result;
      }

      #endregion


      #region Multiple Nodes Convertion

      public static ICollection<string> ConvertToUncPath( ICollection<string> userInput )
      {
         // A null collection throws; null or blank items inside it are allowed.
         if( userInput == null )
            throw new ArgumentNullException( "userInput" );

         List<string> result = new List<string>();

         foreach( string currentItem in userInput )
         {
            // Items that are null or blank after trimming come back as null and are dropped, so
            // the output can be shorter than the input.
            string pathItem = ConvertToUncPath( currentItem );
            if( string.IsNullOrEmpty( pathItem ) == false )
               result.Add( pathItem );
         }

         return result;
      }


      /// <summary>
      /// Removes every path lying strictly inside another listed path that names a share; the paths
      /// are compared as strings, without following links. Example: {\\s\a, \\s\a\b, \\s} gives
      /// {\\s\a, \\s}. \\s\a\b lies under \\s\a, while \\s has no share part and so removes
      /// nothing.
      /// </summary>
      public static ICollection<string> RemoveNestedPaths( ICollection<string> uncPathList )
      {
         if( uncPathList == null )
            throw new ArgumentNullException( "uncPathList" );

         // The loops read the input while removal happens on this copy, so the enumerated
         // collection is never changed.
         List<string> result = new List<string>( uncPathList );

         // result currently contains all unsorted paths

         foreach( string outer in uncPathList )
         {
            foreach( string inner in uncPathList )
            {
               // strict is true, so a path never removes itself, and an exact duplicate of a path
               // stays in the result.
               if( GetSharePart( inner ) != string.Empty && CheckDereferencedPathNesting( inner, outer, true ) )
               {
                  // List.Remove drops only the first equal entry.
                  result.Remove( outer );
                  break;
               }
            }
         }

         return result;
      }

      #endregion


      #region Scanning

      /// <summary>
      /// Collects the information about regular share type.
      /// </summary>
      internal static void CollectRegularShareInfo( ShareInfo result, ShareType shareMask, bool sysAcl, IErrorListener isel )
      {
         // Fills the detail fields of an existing ShareInfo from a level-502 query for its server
         // and share name.
         FSCRLib.ServerAnalysis.ShareInfo502 shareInfo502 =
            NetApiHelper.GetShareInfo( result.ServerName, result.ShareName );

         result.LocalPath = NormalizeLocalPath( shareInfo502.shi_path );

         // Share permissions are set only when the query returned a security descriptor.
         if( shareInfo502.shi_sd != null )
         {
            DirectorySecurity dirSecurity = new DirectorySecurity();
            dirSecurity.SetSecurityDescriptorBinaryForm( shareInfo502.shi_sd );
            result.SharePermissions = dirSecurity;
         }

         result.UserLimit = shareInfo502.shi_max_uses;
         result.Remark = shareInfo502.shi_remark;
         result.ShareFlags = NetApiHelper.GetShareFlags( result.ServerName, result.ShareName );

         // A share type with any bit in the mask is rejected after the fields above are filled.
         // GetSharesOnServer catches the exception and still keeps the partly filled ShareInfo.
         if( ( shareInfo502.shi_type & shareMask ) > 0 )
            throw new ArgumentException(
               Funcs.CurrentCultureFormatter(
                  Resources.InvalidShareType, result.ConstructUncPath(), shareInfo502.shi_type ) );

         // For Special shares with sysAcl requested, the permissions are replaced by the
         // descriptor read from the remote registry.
         if( shareInfo502.shi_type == ShareType.Special && sysAcl )
         {
            try
            {
               DirectorySecurity dirSecurity = new DirectorySecurity();
               dirSecurity.SetSecurityDescriptorBinaryForm( GetSysAclForWinreg( result.ServerName ) );
               result.SharePermissions = dirSecurity;
            }
            catch( Exception exc )
            {
               // On failure the error goes to the listener and the permissions set from the share
               // query stay as they were.
               string error = Resources.FileServerShareSecurityError;
               Tracer.TraceFormatInfo( error, result.ConstructUncPath(), exc );
               isel.Add( new Error( SeverityLevel.Error, result.ServerName, Funcs.CurrentCultureFormatter( error, result.ConstructUncPath(), exc.Message ) ) );
            }
         }
      }


      /// <summary>
      /// Looks for any share info over registry.
      /// </summary>
      /// <remarks>
      /// Registry has sysAcl on the root node.
      /// </remarks>
      private static byte[] GetSysAclForWinreg( string serverName )
      {
         byte[] result = null;

         // Opens HKLM on the remote server; both keys are disposed when the using blocks end.
         using( RegistryKey lm = RegistryKey.OpenRemoteBaseKey( RegistryHive.LocalMachine, serverName ) )
         {
            using( RegistryKey lanman = lm.OpenSubKey( @"System\CurrentControlSet\Services\LanmanServer" ) )
            {
               // A missing service key is turned into DirectoryNotFoundException, which the caller
               // reports.
               if( lanman == null )
                  throw new DirectoryNotFoundException( @"System\CurrentControlSet\Services\LanmanServer" );

               // RegistryKey.GetValue returns null when the value is absent, so the result can be
               // null.
               result = (byte[])lanman.GetValue( "Security" );
            }
         }

         return result;
      }


      /// <summary>
      /// Fix the type of input local path string.
      /// </summary>
      /// <remarks>
      /// Remote registry stores bastardy local paths like \??\C:\, it must be C:\ instead.
      /// </remarks>
      internal static string NormalizeLocalPath( string shi_path )
      {
         // Only paths starting with \??\ are changed: forward slashes become backslashes and the
         // path goes through Funcs.Combine with an empty first part. Any other path is returned as
         // given. The input must not be null.
         if( shi_path.StartsWith( @"\??\" ) )
            return Funcs.Combine( string.Empty, shi_path.Replace( '/', '\\' ) );

         return shi_path;
      }


      /// <summary>
      /// Collects all available shares in the given file server.
      /// </summary>
      internal static ICollection<ShareInfo> GetSharesOnServer(
         BaseNode node,
         ShareType shareTypeMask,
         bool shareRoughScan,
         bool sysAcl,
         IErrorListener isel )
      {
         // A failure of this share enumeration is not caught here and reaches the caller; only
         // per-share and DFS namespace failures are reported to the listener.
         FSCRLib.ServerAnalysis.ShareInfo2[] types2 =
            NetApiHelper.EnumerateShare<FSCRLib.ServerAnalysis.ShareInfo2>( node.ServerData.ServerName );

         List<ShareInfo> result = new List<ShareInfo>();

         // Every ShareInfo built below carries this server name.
         string server = node.ServerData.ServerName;

         // Take all SMB shares ...
         foreach( FSCRLib.ServerAnalysis.ShareInfo2 type2 in new List<FSCRLib.ServerAnalysis.ShareInfo2>( types2 ) )
         {
            // did recieved type match the request ...
            if( ( type2.shi_type & shareTypeMask ) > 0 )
               continue;

            // A share whose type has any bit in the mask is skipped before this point.
            ShareInfo share = new ShareInfo( node ); // Make it easier to eat by GC
            share.ServerName = server;
            share.ShareName = type2.shi_netname;
            share.LocalPath = NormalizeLocalPath( type2.shi_path );

            // A rough scan keeps only the name and local path from the enumeration and skips the
            // per-share query.
            if( !shareRoughScan )
            {
               // One share's failure is reported and the share is still added with whatever was
               // filled.
               try
               {
                  CollectRegularShareInfo( share, shareTypeMask, sysAcl, isel );
               }
               catch( Exception exc )
               {
                  string error = Resources.FileServerShareDiscoveryError;
                  Tracer.TraceFormatInfo( error, share.ConstructUncPath(), exc );
                  isel.Add( new Error( SeverityLevel.Error, server, string.Format( error, share.ConstructUncPath(), exc.Message ) ) );
               }
            }

            result.Add( share );
         }

         // DFS namespaces are added as shares with only the server and name set, and no local
         // path.
         try
         {
            // Take all DFS Namespaces as SMB shares in assumption it couldn't be replicas here
            foreach( string dfsNamespace in DfsHelper.EnumDfsNamespaces( node ) )
            {
               ShareInfo share = new ShareInfo( node ); // Make it easier to eat by GC
               share.ServerName = server;
               share.ShareName = dfsNamespace;
               result.Add( share );
            }
         }
         catch( Exception exc )
         {
            string error = Resources.DfsNamespacesEnumError;

            Win32Exception win32Exc = exc as Win32Exception;
            TraceLevel traceLevel = TraceLevel.Level50; // Override the default trace level to avoid trace entrances inundation

            // That single error code is only traced at the lower level and not reported; any other
            // exception goes to the listener and is traced at the default level.
            if( win32Exc == null || win32Exc.NativeErrorCode != 1722 ) // RPC_S_SERVER_UNAVAILABLE
            {
               isel.Add( new Error( SeverityLevel.Error, node.ServerData.ServerName, string.Format( error, node.ServerData.ServerName, exc.Message ) ) );
               traceLevel = TraceLevel.DefaultLevel;
            }
            Tracer.TraceFormatInfo( traceLevel, error, node.ServerData.ServerName, exc );
         }

         return result;
      }


      /// <summary>
      /// Same flow as GetSharesOnServer, but it starts from level-1 records, which carry no local
      /// path. LocalPath is therefore set only when the detailed scan runs CollectRegularShareInfo,
      /// and it stays unset in a rough scan.
      /// </summary>
      internal static ICollection<ShareInfo> GetSharesOnServer2(
         BaseNode node,
         ShareType shareTypeMask,
         bool shareRoughScan,
         bool sysAcl,
         IErrorListener isel )
      {
         FSCRLib.ServerAnalysis.ShareInfo1[] types1 =
            NetApiHelper.EnumerateShare<FSCRLib.ServerAnalysis.ShareInfo1>( node.ServerData.ServerName );

         List<ShareInfo> result = new List<ShareInfo>();

         string server = node.ServerData.ServerName;

         // Take all SMB shares ...
         foreach( FSCRLib.ServerAnalysis.ShareInfo1 type1 in new List<FSCRLib.ServerAnalysis.ShareInfo1>( types1 ) )
         {
            // Allow to collect everything excepting special and deleted types
            if( ( type1.shi1_type & shareTypeMask ) > 0 )
               continue;

            ShareInfo share = new ShareInfo( node ); // Make it easier to eat by GC
            share.ServerName = server;
            share.ShareName = type1.shi1_netname;

            if( !shareRoughScan )
            {
               try
               {
                  CollectRegularShareInfo( share, shareTypeMask, sysAcl, isel );
               }
               catch( Exception exc )
               {
                  string error = Resources.FileServerShareDiscoveryError;
                  Tracer.TraceFormatInfo( error, share.ConstructUncPath(), exc );
                  isel.Add( new Error( SeverityLevel.Error, server, string.Format( error, share.ConstructUncPath(), exc.Message ) ) );
               }
            }

            result.Add( share );
         }

         try
         {
            // Take all DFS Namespaces as SMB shares in assumption it couldn't be replicas here
            foreach( string dfsNamespace in DfsHelper.EnumDfsNamespaces( node ) )
            {
               ShareInfo share = new ShareInfo( node ); // Make it easier to eat by GC
               share.ServerName = server;
               share.ShareName = dfsNamespace;
               result.Add( share );
            }
         }
         catch( Exception exc )
         {
            string error = Resources.DfsNamespacesEnumError;

            Win32Exception win32Exc = exc as Win32Exception;
            TraceLevel traceLevel = TraceLevel.Level50; // Override the default trace level to avoid trace entrances inundation

            if( win32Exc == null || win32Exc.NativeErrorCode != 1722 ) // RPC_S_SERVER_UNAVAILABLE
            {
               isel.Add( new Error( SeverityLevel.Error, node.ServerData.ServerName, string.Format( error, node.ServerData.ServerName, exc.Message ) ) );
               traceLevel = TraceLevel.DefaultLevel;
            }
            Tracer.TraceFormatInfo( traceLevel, error, node.ServerData.ServerName, exc );
         }

         return result;
      }

      #endregion


      #region Array Methods

      public static ICollection<string> GetServerList( IEnumerable<SharePath> sharePaths )
      {
         if( sharePaths == null )
            throw new ArgumentNullException( "sharePaths" );

         // The dictionary serves as a case-insensitive set; only its keys matter.
         Dictionary<string, int> result = new Dictionary<string, int>( StringComparer.OrdinalIgnoreCase );

         foreach( SharePath sharePath in sharePaths )
            result[sharePath.Share.ServerName] = 1;

         // Distinct server names, in no defined order.
         return new List<string>( result.Keys );
      }


      public static ICollection<string> GetServerList( IEnumerable<string> uncPaths )
      {
         if( uncPaths == null )
            throw new ArgumentNullException( "uncPaths" );

         Dictionary<string, int> result = new Dictionary<string, int>( StringComparer.OrdinalIgnoreCase );

         // An empty or null path adds an empty-string entry.
         foreach( string uncPath in uncPaths )
            result[GetServerPart( uncPath )] = 1;

         return new List<string>( result.Keys );
      }


      public static ICollection<SharePath> RemoveServer( IEnumerable<SharePath> sharePaths, BaseNode node )
      {
         if( sharePaths == null )
            throw new ArgumentNullException( "sharePaths" );

         List<SharePath> result = new List<SharePath>();

         foreach( SharePath sharePath in sharePaths )
         {
            // Matching uses NodeComparer1, unlike the NodeComparer3 used by the other node checks
            // here.
            if( new NodeComparer1().Equals( sharePath.Share.Node, node ) )
               continue;

            result.Add( sharePath );
         }

         return result;
      }


      /// <summary>
      /// Keeps input order and matches the server part without regard to case.
      /// </summary>
      internal static ICollection<string> FilterUncPathsByServer( ICollection<string> uncPaths, string serverName )
      {
         List<string> result = new List<string>();

         foreach( string uncPath in uncPaths )
         {
            if( !string.Equals( GetServerPart( uncPath ), serverName, StringComparison.OrdinalIgnoreCase ) )
               continue;

            result.Add( uncPath );
         }

         return result;
      }


      /// <summary>
      /// Reduces each path to its \\Srv\Share prefix and drops duplicates. Example: \\Srv\Share\A
      /// and \\srv\share\B become one entry, and the dictionary keeps the spelling seen first.
      /// </summary>
      public static ICollection<string> GetSharePaths( IEnumerable<string> uncPaths )
      {
         if( uncPaths == null )
            throw new ArgumentNullException( "uncPaths" );

         Dictionary<string, int> result = new Dictionary<string, int>( StringComparer.OrdinalIgnoreCase );

         foreach( string sharePath in uncPaths )
         {
            string sharePathPart = Funcs.Combine( @"\\" + GetServerPart( sharePath ), GetSharePart( sharePath ) );
            result[sharePathPart] = 0;
         }

         return new List<string>( result.Keys );
      }


      /// <summary>
      /// Returns the first local path whose node NodeComparer3 matches, or null when none does.
      /// </summary>
      public static LocalPath SelectLocalPathByServer( IEnumerable<LocalPath> localPaths, BaseNode node )
      {
         if( localPaths == null )
            throw new ArgumentNullException( "localPaths" );

         foreach( LocalPath localPath in localPaths )
         {
            if( !new NodeComparer3().Equals( localPath.Node, node ) )
               continue;

            return localPath;
         }

         return null;
      }


      /// <summary>
      /// Inputs come first, followed by the link paths found under them. The input sequence is
      /// enumerated twice, and duplicates between the two parts are not removed.
      /// </summary>
      public static ICollection<SharePath> GetDfsEffectivePathList( IEnumerable<SharePath> sharePaths )
      {
         List<SharePath> result = new List<SharePath>( sharePaths );
         result.AddRange( FindLinksInPaths( sharePaths ) );
         return result;
      }


      /// <summary>
      /// True when the input names serverName alone with no share. Example: for serverName srv, the
      /// item srv becomes \\srv, its share part is empty, and the result is true; \\srv\data has
      /// share data and does not count.
      /// </summary>
      public static bool ContainsSingleServerName( ICollection<string> userInput, string serverName )
      {
         foreach( string uncPath in FilterUncPathsByServer( ConvertToUncPath( userInput ), serverName ) )
         {
            if( string.IsNullOrEmpty( GetSharePart( uncPath ) ) )
               return true;
         }

         return false;
      }

      #endregion


      #region Internal Methods

      public static void FillVolumesMaps( ShareNode node, IServerErrorListener isel, NetworkCredential wmiCred, bool isLocal )
      {
         if( node == null )
            throw new ArgumentNullException( "node" );

         // A local run reads the volumes on this machine directly, and WMI is used only for remote
         // servers.
         if( isLocal )
         {
            node.VolumeData.VolumesMap = VolumesProspector.Prospect();
            return;
         }
         // GetVolumesMapWmi returns null on any failure, so the map can be null after this call.
         node.VolumeData.VolumesMap = GetVolumesMapWmi( node.ServerData.ServerName, wmiCred, isel );
      }


      public static void LoadVolumesMaps( ShareNode node, string saveToDir )
      {
         if( node == null )
            throw new ArgumentNullException( "node" );

         // A map already in memory is left as it is, so a freshly gathered map is not overwritten
         // by a saved file.
         if( node.VolumeData.VolumesMap == null )
         {
            node.VolumeData.VolumesMap =
               Funcs.LoadFromXml<VolumesMap>(
                  Funcs.Combine( saveToDir, Funcs.Formatter( "{0}.VolumesMap.xml", node.ServerData.ServerName ) ), false );
         }
      }


      public static void LoadVolumesMaps( HashSet20<BaseNode> nodeList, string saveToDir )
      {
         if( nodeList == null )
            throw new ArgumentNullException( "nodeList" );

         // Each node is cast to ShareNode; any other node type throws InvalidCastException.
         foreach( BaseNode baseNode in nodeList.Keys )
            LoadVolumesMaps( (ShareNode)baseNode, saveToDir );
      }


      public static void SaveVolumesMaps( ShareNode node, string saveToDir )
      {
         if( node == null )
            throw new ArgumentNullException( "node" );

         // Nothing is written when no map exists. The file name matches the one LoadVolumesMaps
         // reads, so a saved map can be loaded back.
         if( node.VolumeData.VolumesMap != null )
         {
            Funcs.SaveToXml( node.VolumeData.VolumesMap, Funcs.Combine( saveToDir, Funcs.Formatter( "{0}.VolumesMap.xml", node.ServerData.ServerName ) ) );
         }
      }


      public static void SaveVolumesMaps( HashSet20<BaseNode> nodeList, string saveToDir )
      {
         if( nodeList == null )
            throw new ArgumentNullException( "nodeList" );

         foreach( BaseNode baseNode in nodeList.Keys )
            SaveVolumesMaps( (ShareNode)baseNode, saveToDir );
      }


      /// <summary>
      /// Any exception is traced with the server name and null is returned instead of rethrowing.
      /// </summary>
      public static VolumesMap GetVolumesMapWmi( string serverName, NetworkCredential wmiCred, IServerErrorListener isel )
      {
         try
         {
            return ProspectOverWmi( serverName, wmiCred );
         }
         catch( Exception e )
         {
            Tracer.TraceFormatInfo( "{0}: {1}", serverName, e );
         }

         return null;
      }


      public static VolumesMap ProspectOverWmi( string serverName, NetworkCredential cred )
      {
         // Queries the root\CIMV2 namespace on the server with the given credentials.
         RemoteVolumesProspector p = new RemoteVolumesProspector( serverName, cred, @"root\CIMV2" );
         // The delegate passes its result out through this captured variable, which starts as
         // null.
         VolumesMap map = null;

         HangingMethodWrapper hmw = new HangingMethodWrapper( delegate { map = p.Prospect(); }, 180 ); // 3 minutes needed for big shares (2012-03-14).
         hmw.Execute();

         return map;
      }

      #endregion


      #region Private Methods

      /// <summary>
      /// Trims blank characters with Funcs.TrimEmptyChars, strips leading and trailing backslashes
      /// and prefixes a double backslash. Example: srv\share\ gives \\srv\share and \\\\srv gives
      /// \\srv, while null or blank input gives null.
      /// </summary>
      public static string ConvertToUncPath( string userInput )
      {
         userInput = Funcs.TrimEmptyChars( userInput );
         if( string.IsNullOrEmpty( userInput ) == false )
         {
            userInput = userInput.Trim( '\\' );
            return @"\\" + userInput;
         }
         return null;
      }


      // struct -> class because we need the reference type to path by reference in 
      // FindShareTarget, FindLocalTarget
      private sealed class PathAggregator<T>
      {
         /// <summary>
         /// Ordered chain from the starting path to the one currently being resolved; its last
         /// element is the current path.
         /// </summary>
         private List<T> aggregator = new List<T>();
         private readonly IEqualityComparer<T> comparer;


         /// <summary>
         /// The comparer is used only by ContainsKey to detect a loop.
         /// </summary>
         public PathAggregator( IEqualityComparer<T> comparer )
         {
            this.comparer = comparer;
         }


         public List<T> Aggregator
         {
            get
            {
               return aggregator;
            }
         }


         /// <summary>
         /// Builds a set from the whole chain on every call and checks membership with the chain's
         /// comparer.
         /// </summary>
         public bool ContainsKey( T item )
         {
            HashSet20<T> ctx = new HashSet20<T>( comparer );
            ctx.Put( Aggregator );

            return ctx.Contains( item );
         }
      }
      #endregion
   }
}

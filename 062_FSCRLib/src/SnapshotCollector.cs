using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.IO;
using Ellavan.Utils;
using FSCRLib.ServerAnalysis;
using FSCRLib.Streams.Util;
using FSCRLib.ServerSessions;
using FSCRLib.Omits;
using FSCRLib.ShareAnalysis;
using FSCRLib.Impl;
using FSCRLib.DataCollectors;
using FSCRLib.DataCollectors.Snapshot;
using FSCRLib.DataCollectors.Snapshot.Security;
using FSCRLib.UFunctions;

namespace FSCRLib
{
	public class SnapshotCollector
	{
		[Serializable]
		public class Options
		{
			/// <summary>
			/// Selects local paths and LocalThreadNum when true, UNC paths and RemoteThreadNum when
			/// false.
			/// </summary>
			public bool IsLocal { get { return isLocal; } set { isLocal = value; } }
			public uint LocalThreadNum { get { return localThreadNum; } set { localThreadNum = value; } }
			public uint RemoteThreadNum { get { return remoteThreadNum; } set { remoteThreadNum = value; } }
			public AccessControlSections FilteredAcSections { get { return filteredAcSections; } set { filteredAcSections = value; } }
			public bool StopCheckOnMaxError { get { return stopCheckOnMaxError; } set { stopCheckOnMaxError = value; } }

			private bool isLocal;
			private uint localThreadNum;
			private uint remoteThreadNum;
			private AccessControlSections filteredAcSections;
			private bool stopCheckOnMaxError;
		}


		internal SnapshotCollector( string tempDirectory, OmitCollectList parser, FSCRLib.DataCollectors.Snapshot.ErrorHandler2 errorHandler, SystemAclTuner2 systemAclTuner, Options opt )
		{
			_tempDirectory = tempDirectory;
			_parser = parser;
			_errorHandler = errorHandler;
			_options = opt;
			// The walker takes the filter and error-limit settings once here; changing Options
			// later does not reach it.
			_treeWalker = new TreeWalker( systemAclTuner, parser, errorHandler );
			_treeWalker.FilteredAcSections = opt.FilteredAcSections;
			_treeWalker.StopCheckOnMaxError = opt.StopCheckOnMaxError;
		}


		/// <summary>
		/// Backup privilege lets the walk read security on objects the account has no direct access
		/// to; failure is only traced, and the walk goes on with whatever access it has.
		/// </summary>
		private void EnableBackupPrivileges()
		{
			try
			{
				// always enable backup privileges
				PrivilegeCounter.GetInstance().SetPrivileges("SeBackupPrivilege", true);
			}
			catch (Exception exception)
			{
				// nothing to do
				Tracer.TraceFormatInfo("Unexpected error occured: {0}", exception);
			}
		}


		/// <summary>
		/// Maps share paths to their current targets and the links found in them.
		/// </summary>
		/// <param name="sharePaths"> Shares roots to detect real shared places thru paths. </param>
		/// <param name="computer"> Associated computer. </param>
		/// <returns>
		/// resolved paths mapped to targets (remote) and symlinks (remote).
		/// </returns>
		private static IDictionary< SharePath, HashSet20< SharePath > > MapPath2TargetAndSymlinks( IEnumerable<SharePath> sharePaths, BaseNode computer )
		{
			// do resolving
			var dictionary = new Dictionary< SharePath, HashSet20< SharePath > >();
			
			foreach ( var sharePath in sharePaths )
			{
				// Each share must resolve to exactly one current target; zero or several throws
				// with the share's UNC path as the message.
				var targets = ShareHelper.FindCurrentShareTargetByNode( sharePath, computer );

				if ( targets.Count != 1 )
				{
					throw new InvalidOperationException( sharePath.ConstructUncPath( ) );
				}

				var target = new List<SharePath>(targets)[0];

				// mapping from resolved path to targets and links...
				dictionary[target] = new HashSet20< SharePath >( );

				foreach ( var link in ShareHelper.FindLinksInPaths( target ) )
				{
					var nested = false;

					// A link is skipped when the nesting check passes against one already kept, so
					// a link reached through another is not listed twice.
					foreach ( var existing in dictionary[ target ].Keys )
					{
						if ( ShareHelper.CheckDereferencedPathNesting( existing.ConstructUncPath(), link.ConstructUncPath(), false ) )
						{
							nested = true;
							break;
						}
					}

					if ( !nested )
					{
						dictionary[ target ].Put( link );
					}
				}
			}

			return dictionary;
		}


		/// <summary>
		/// Maps root path to target name (UNC).
		/// </summary>
		/// <param name="paths"> Collection of root UNC paths. </param>
		/// <param name="computer"> Associated computer. </param>
		/// <returns> Mapping from target UNC path to link UNC paths. </returns>
		internal static IDictionary<string, HashSet20<string>> MakeBoundMap2( IEnumerable<SharePath> paths, BaseNode computer )
		{
			// Uses the default string comparer, so targets differing only in case get separate
			// entries here, unlike MakePathMap.
			var retVal = new Dictionary< string, HashSet20< string > >();

			// MapPath2TargetAndSymlinks resolves real path to remote targets, also containing
			// the link paths in Value keys.
			// 
			foreach ( var entry in MapPath2TargetAndSymlinks( paths, computer ) )
			{
				var target = entry.Key.ConstructUncPath();

				// Each target starts with a fresh set holding the UNC forms of its links.
				retVal[ target ] = new HashSet20< string >();

				foreach ( var realPath in entry.Value.Keys )
				{
					retVal[ target ].Put( realPath.ConstructUncPath( ) );
				}
			}

			return retVal;
		}


		/// <summary>
		/// Maps root path to local path.
		/// </summary>
		/// <param name="paths"> Collection of root UNC paths. </param>
		/// <param name="computer"> Associated computer. </param>
		/// <returns> Mapping from real (local) path to symlink roots, real path is local path.</returns>
		internal static IDictionary<string, HashSet20<string>> MakeLocalBoundMap( IEnumerable<SharePath> paths, BaseNode computer )
		{
			var retVal = new Dictionary< string, HashSet20<string> >();

			foreach ( var entry in MapPath2TargetAndSymlinks( paths, computer ) )
			{
				// The third argument is false for the share target and true for its links below.
				var targetSet = ShareHelper.ConvertSharePathToLocal( entry.Key, computer, false );

				// Local conversion must give exactly one path, otherwise the UNC path is thrown as
				// the error.
				if ( targetSet.Count != 1 )
				{
					throw new InvalidOperationException( entry.Key.ConstructUncPath() );
				}

				var target = new List<LocalPath>(targetSet)[0].PathOnServer;

				retVal[target] = new HashSet20<string>();

				foreach ( var symlink in entry.Value.Keys )
				{
					var result = ShareHelper.ConvertSharePathToLocal( symlink, computer, true );

					if ( result.Count != 1 )
					{
						throw new InvalidOperationException( symlink.ConstructUncPath( ) );
					}

					var realPath = new List<LocalPath>(result)[0].PathOnServer;

					retVal[ target ].Put( realPath );
				}
			}

			return retVal;
		}



		// This is main method to construct correct mapping from file system paths to root names.
		// 
		internal static Dictionary< string, HashSet20< string > > MakePathMap( IEnumerable<SharePath> paths, BaseNode computer )
		{
			// FSObjectPathEqualityComparer lets several shares over one folder collapse to a
			// single key, and the set collects every share name for it, case-insensitively.
			var mapping = new Dictionary< string, HashSet20< string > >( new FSObjectPathEqualityComparer( ) );

			foreach ( var path in paths )
			{
				var targets = ShareHelper.FindCurrentShareTargetByNode(path, computer);
	
				if ( targets.Count != 1 )
				{
					throw new InvalidOperationException( path.ConstructUncPath( ) );
				}

				foreach ( var target in targets )
				{
					var targetPath = target.ConstructUncPath( );
					var targetMirror = path.ConstructUncPath( );
		
					if ( !mapping.ContainsKey( targetPath ) )
					{
						mapping[ targetPath ] = new HashSet20<string>( StringComparer.OrdinalIgnoreCase );
					}
		
					// Example: shares \\srv\a and \\srv\b over the same folder give one key with
					// the set {\\srv\a, \\srv\b}.
					mapping[ targetPath ].Put( targetMirror );
				}
			}

			return mapping;
		}


		internal static Dictionary< string, HashSet20<string> > MakeLocalPathMap( IEnumerable<SharePath> paths, BaseNode computer )
		{
			var mapping = new Dictionary< string, HashSet20<string> >( new FSObjectPathEqualityComparer() );

			foreach ( var path in paths )
			{
				// Same as MakePathMap, but keyed by the path on the server so local walking reads
				// the disk directly.
				var targets = ShareHelper.ConvertSharePathToLocal(path, computer);
	
				if ( targets.Count != 1 )
				{
					throw new InvalidOperationException( path.ConstructUncPath() );
				}

				foreach ( var target in targets )
				{
					var targetPath = target.PathOnServer;
					var targetMirror = path.ConstructUncPath( );

					if (!mapping.ContainsKey(targetPath))
					{
						mapping[targetPath] = new HashSet20<string>(StringComparer.OrdinalIgnoreCase);
					}

					mapping[targetPath].Put(targetMirror);
				}
			}

			return mapping;
		}


		internal void CollectUnsorted(IEnumerable<FSCRLib.ShareAnalysis.SharePath> sharePaths, 
		                              FSCRLib.ServerAnalysis.BaseNode computer, 
		                              FSCRLib.Streams.Util.IOutputConveyer<FSCRLib.FSObject> output)
		{
			IDictionary<string, HashSet20<string>> dict;
			IDictionary<string, HashSet20<string>> boundMap;
			uint threadNum;

			// The path map and link map must come from the same mode, local or UNC, because the
			// walker pairs them by key.
			if (_options.IsLocal)
			{
				dict = MakeLocalPathMap(sharePaths, computer);
				// this is a set of local path symlinks
				boundMap = MakeLocalBoundMap( sharePaths, computer );
				threadNum = _options.LocalThreadNum;
			}
			else
			{
				dict = MakePathMap(sharePaths, computer);
				boundMap = MakeBoundMap2( sharePaths, computer );
				threadNum = _options.RemoteThreadNum;
			}

			// Privileges are set right before the walk, after the maps are built.
			EnableBackupPrivileges();
			_treeWalker.TraverseFileTree( computer.ServerData.ServerName, dict, boundMap, output, SecurityInterceptor.TuneMode.None, threadNum );
		}


		/// <summary>
		/// Extracts file system rights for the given computer starting at roots.
		/// </summary>
		/// <param name="computerName"> Associated computer. </param>
		/// <param name="roots"> The list of roots to process. </param>
		/// <param name="fsPaths"> Real file system path. </param>
		/// <param name="symlinks"> Associated reparse points. </param>
		/// <param name="tmpFile"> The snapshot file to write. </param>
		/// <returns> Container with snapshot extraction parameters. </returns>
		internal FileSystemSnapshotFile CollectUnsorted(
			string computerName,
			IList<string> roots, 
			List< List<string> > fsPaths, 
			List< List<string> > symlinks,
			string tmpFile )
		{
			var dict = MakeBoundMap(roots, fsPaths);
			var boundMap = MakeBoundMap(roots, symlinks);
			var threadNum = _options.IsLocal ? _options.LocalThreadNum : _options.RemoteThreadNum;
			// Only the file name is kept; the caller is expected to locate it in its own
			// directory.
			var dada = new FileSystemSnapshotFile( Path.GetFileName( tmpFile ) );

			EnableBackupPrivileges();

			// The thread-safe wrapper lets walker threads share one writer; both are disposed,
			// flushing the file, before the result returns.
			using ( var writer = new SnapshotWriter( tmpFile ) )
			using ( var threadSafeOutput = new ThreadSafeOutput<FSCRLib.FSObject>(writer) )
				_treeWalker.TraverseFileTree( computerName, dict, boundMap, threadSafeOutput, SecurityInterceptor.TuneMode.None, threadNum );

			return dada;
		}


		internal ThreadWrapper TraverseTreeAsync(
			string computerName, 
			IList<string> roots, 
			List<List<string>> fsPaths, 
			List<List<string>> symlinks, 
			IOutputConveyer<FSObject> output, 
			SecurityInterceptor.TuneMode mode )
		{
			var threadNum = _options.IsLocal ? _options.LocalThreadNum : _options.RemoteThreadNum;
			return _treeWalker.TraverseFileTreeAsync( computerName, 
			                                          MakeBoundMap( roots, fsPaths ), 
			                                          MakeBoundMap( roots, symlinks ), 
			                                          output, 
			                                          mode, 
			                                          threadNum );
		}


		/// <summary>
		/// Returns dictionary whose keys are roots and values are the paths given for each root.
		/// </summary>
		/// <param name="roots"> Roots. </param>
		/// <param name="paths"> Paths for each root, at the root's index. </param>
		/// <returns>
		/// Container with key-value pairs (root, collection of its paths).
		/// </returns>
		private static IDictionary<string, HashSet20<string>> MakeBoundMap( IList<string> roots, List< List<string> > paths )
		{
			// roots and paths are parallel lists: paths[i] belongs to roots[i], and paths needs at
			// least as many items as roots.
			var retVal = new Dictionary< string, HashSet20< string > >();

			for ( var i = 0; i < roots.Count; i ++ )
			{
				retVal[ roots[ i ] ] = new HashSet20< string >();
				// A duplicate root replaces the earlier entry, so only its last path list remains.
				retVal[ roots[ i ] ].Put( paths[ i ] );
			}

			return retVal;
		}


		internal FileSystemSnapshotFile Collect(IEnumerable<SharePath> sharePaths, BaseNode computer, string tempFile )
		{
			// construct random name
			var unsortedFile = tempFile;
			// A random name in the temp directory avoids collisions when several snapshots are
			// sorted at once.
			var fileName = Funcs.Combine( _tempDirectory, Path.GetRandomFileName() );

			EnableBackupPrivileges();

			var dada = new FileSystemSnapshotFile( Path.GetFileName( tempFile ) );

			// first, collecting to unsorted file
			using ( var writer = new SnapshotWriter(tempFile) )
			using ( var threadSafeOutput = new ThreadSafeOutput<FSObject>(writer) )
				this.CollectUnsorted(sharePaths, computer, threadSafeOutput);

			// second, do sorting
			try
			{
				Tracer.TraceFormatInfo( "Finished unsorted recovering on {0}, file length: {1} bytes.", computer.ServerData.ServerName, new FileInfo( unsortedFile ).Length );
				Tracer.TraceFormatInfo( "Sorting snapshot on {0}.", computer.ServerData.ServerName );

				// The sorted result is written to fileName, and Count is taken from the sort.
				dada.Count = SnapshotWriter.SortSnapshot( fileName, unsortedFile, _tempDirectory );

				Tracer.TraceFormatInfo( "Snapshot was sorted on {0}.", computer.ServerData.ServerName );
			}
			catch ( Exception )
			{
				try
				{
					// On a sort failure the unsorted file is removed before rethrowing; on success
					// it is kept, since the returned object names it.
					File.Delete( unsortedFile );
				}
				catch ( Exception exception )
				{
					Tracer.TraceFormatInfo( "On {0}: {1} COULD NOT BE DELETED: {2}!", computer.ServerData.ServerName, unsortedFile, exception );
				}

				throw;
			}
			finally
			{
				try
				{
					// The random-named file is deleted both on success and on failure.
					File.Delete( fileName );
				}
				catch ( Exception exception )
				{
					Tracer.TraceFormatInfo( "On {0}: {1} COULD NOT BE DELETED: {2}!", computer.ServerData.ServerName, fileName, exception );
				}
			}

			return dada;
		}

		private string _tempDirectory;
		
		// omit list
		private OmitCollectList _parser;

	    private FSCRLib.DataCollectors.Snapshot.ErrorHandler2 _errorHandler;
		
		// options
		private Options _options;

		// the real walker object
		private TreeWalker _treeWalker;
	}
}

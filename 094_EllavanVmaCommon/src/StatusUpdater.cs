/*
 * Tracks a collector run's status in a configuration-server node tree kept under the collector's
 * path for one moId, and writes that status there. The constructor reads the node's previous main
 * status, timestamp and item statuses, so a cancelled run can put them back. StartAsync starts a
 * background thread that writes the in-progress status, then waits a minute between passes; in
 * Always mode it writes on every pass, otherwise only after IncrementUpdateCount has changed the
 * counter. Stop with a result ends that loop and writes the final status while holding thisLock,
 * which also guards the loop body. Item statuses can be overridden by correlated status nodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using Ellavan.Vma.Common.Provider;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.Vma.Common
{
	public class StatusUpdater
	{
		/// <summary>
		/// Throws ArgumentNullException for both null and empty moId. The configuration server is
		/// read here, so construction needs it reachable. A null correlatedStatusNodeNames turns
		/// correlation off.
		/// </summary>
		public StatusUpdater( string moId, CancellationToken cancellationToken, string statusNodeName, string [ ] correlatedStatusNodeNames = null )
			: this( )
		{
			if ( string.IsNullOrEmpty( moId ) )
			{
				throw new ArgumentNullException( "moId" );
			}

			this.moId = moId;
			this.cancellationToken = cancellationToken;
			this.correlatedStatusNodeNames = correlatedStatusNodeNames;

			this.statusNodeName = statusNodeName;

			GetOldStatus( this.statusNodeName, out this.initialStatus, out this.initialStatusDateTime, out this.initialItemsStatus );

			Trace.TraceInformation( string.Concat( $"Initial status for '{statusNodeName}' is ", initialStatus ) );
		}

		/// <summary>
		/// Chained first so the lazy provider and the lock exist before the public constructor
		/// reads the old status; the config server is fetched on the first Get.
		/// </summary>
		private StatusUpdater( )
		{
			this.configServerProvider = new LazyProvider<IConfigServer>( ConfigServerFactory.GetInstance );
			this.thisLock = new object( );
		}

		public string InitialStatus => initialStatus;

		public string InitialStatusDateTime => initialStatusDateTime;

		/// <summary>
		/// Returns a new empty dictionary when the node had no status, because GetOldStatus then
		/// assigns null over the field initializer.
		/// </summary>
		public Dictionary<string, string> InitialItemsStatus
		{
			get
			{
				if ( initialItemsStatus == null )
				{
					return new Dictionary<string, string>( );
				}

				return initialItemsStatus;
			}
		}

		/// <summary>
		/// Read by the update thread under the same lock, so a change applies from its next pass.
		/// </summary>
		public void SetUpdateMode( UpdateStatusMode updateMode )
		{
			lock ( thisLock )
			{
				this.updateMode = updateMode;
			}
		}

		/// <summary>
		/// A call while already started returns without creating a second thread. The thread is a
		/// background thread, so it does not keep the process alive.
		/// </summary>
		public void StartAsync( )
		{
			lock ( thisLock )
			{
				if ( isStarted )
				{
					return;
				}

				isStarted = true;

				Trace.TraceInformation( "Collecting status for " + statusNodeName );
			}

			var statusUpdateThread = new Thread( UpdateStatusPeriodically )
			{
				IsBackground = true,
				Name = "VMA status update thread"
			};

			statusUpdateThread.Start( );
		}

		/// <summary>
		/// The update thread compares this counter with the value it last wrote for; in modes other
		/// than Always only a change triggers a new in-progress write.
		/// </summary>
		public void IncrementUpdateCount( )
		{
			updateCount = updateCount + 1;
		}

		/// <summary>
		/// Only clears the flag: nothing is written, and the thread leaves at its next pass.
		/// </summary>
		public void Stop( )
		{
			lock ( thisLock )
			{
				isStarted = false;

				Trace.TraceInformation( "Stop collecting status for " + statusNodeName );
			}
		}

		/// <summary>
		/// Holding the lock keeps the periodic thread from writing RunInProgress between the flag
		/// change and the final write. Exceptions are traced and not rethrown.
		/// </summary>
		public void Stop( CollectResult collectResult, IDictionary<string, CollectResult> itemToCollectResultMap )
		{
			try
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(thisLock, ref lockTaken);
					isStarted = false;

					Trace.TraceInformation( $"Status collecting done with result '{collectResult}' for '{statusNodeName}'" );
				
					// Cancelled wins even when Error is also set.
					if ( IsCancelled( collectResult ) )
					{
						WriteDefaultOrCancelledStatus( );
					}
					else
					{
						WriteResultStatus( collectResult, itemToCollectResultMap );
					}
				}
				finally
				{
					if (lockTaken)
						Monitor.Exit(thisLock);
				}
			}
			catch ( Exception exception )
			{
				Trace.TraceError( $"StatusUpdater.Stop failed, statusNodeName='{statusNodeName}', collectResult='{collectResult}', error: {exception}" );
			}
		}

		/// <summary>
		/// Restores the status found at construction, with its items, unless there was none or it
		/// was RunInProgress; then the status is cleared. The written timestamp is the current
		/// time, not initialStatusDateTime.
		/// </summary>
		private void WriteDefaultOrCancelledStatus( )
		{
			if ( initialStatus != null && initialStatus != RunInProgress )
			{
				WriteStatus( initialStatus, initialItemsStatus );
			}
			else
			{
				ClearStatus( );
			}
		}

		/// <summary>
		/// For example, a result with the Error flag becomes Error and any other becomes Completed,
		/// for the main status and each item.
		/// </summary>
		private void WriteResultStatus( CollectResult collectResult, IDictionary<string, CollectResult> itemToCollectResultMap )
		{
			var mainStatus = ToString( collectResult );
			var itemToStatusMap = ToStringDictionary( itemToCollectResultMap );

			WriteStatus( mainStatus, itemToStatusMap );
		}

		/// <summary>
		/// Reads every correlated node fresh from the server. Only items that are not Completed are
		/// kept, and when two nodes share an item name the later node's value wins. The map is
		/// empty when no names are configured.
		/// </summary>
		public Dictionary<string, string> GetCorrelatedItemStatuses( )
		{
			Dictionary<string, string> correlatedStatusToStatusMap = new Dictionary<string, string>();
			if ( correlatedStatusNodeNames != null )
			{
				foreach ( string correlatedStatusNodeName in correlatedStatusNodeNames )
				{
					string correlatedMainStatus;
					string correlatedDateTime;
					Dictionary<string, string> correlatedItemStatus;
					GetOldStatus( correlatedStatusNodeName, out correlatedMainStatus, out correlatedDateTime, out correlatedItemStatus );

					if ( correlatedItemStatus != null )
					{
						foreach ( var correlatedStatus in correlatedItemStatus )
						{
							if ( correlatedStatus.Value != Completed )
							{
								correlatedStatusToStatusMap [ correlatedStatus.Key ] = correlatedStatus.Value;
							}
						}
					}
				}

				Trace.TraceInformation(
					"Status for the correlated items is " + string.Join( ", ", correlatedStatusToStatusMap.Select( i => i.Key + " = " + i.Value ) ) );
			}

			return correlatedStatusToStatusMap;
		}

		/// <summary>
		/// The body runs before the first wait, so a write can happen right after start. In
		/// non-Always mode both counters start at zero, so nothing is written until
		/// IncrementUpdateCount runs. The loop ends on a cleared flag (the break still releases the
		/// lock) or a signalled token. Any exception ends the thread.
		/// </summary>
		private void UpdateStatusPeriodically()
		{
			try
			{
				do
				{
					bool lockTaken = false;
					try
					{
						Monitor.Enter(thisLock, ref lockTaken);

						if (!isStarted)
						{
							break;
						}

						var currentUpdateCount = updateCount;
						// Example: updateCount 4 and lastStatusUpdateCount 3 cause a write and set
						// the last count to 4; the next pass with 4 and 4 writes nothing.
						if ( updateMode == UpdateStatusMode.Always
							|| lastStatusUpdateCount != currentUpdateCount )
						{
							WriteStatus( RunInProgress );
							lastStatusUpdateCount = currentUpdateCount;
						}
					}
					finally
					{
						if ( lockTaken )
						{
							Monitor.Exit( thisLock );
						}
					}
				}
				while ( !cancellationToken.WaitHandle.WaitOne( GetStatusUpdateInterval( ) ) );
			}
			catch (Exception exception)
			{
				Trace.TraceError($"Failed to update status for '{statusNodeName}': {exception}");
			}
		}

		/// <summary>
		/// A non-cancelled result writes only the main status and timestamp; existing item statuses
		/// are left as they are.
		/// </summary>
		public void WriteStatus( CollectResult result )
		{
			if ( IsCancelled( result ) )
			{
				WriteDefaultOrCancelledStatus( );
			}
			else
			{
				WriteStatus( ToString( result ) );
			}
		}

		/// <summary>
		/// Creates the node if missing and stores it with the default store mode, not esmUpdate;
		/// the Items child is not touched.
		/// </summary>
		public void WriteStatus( string status )
		{
			using ( var statusNode = GetOrCreateMonitoringNode( true ) )
			{
				WriteCurrentDateTime( statusNode );
				WriteMainStatus( statusNode, status );
				StoreStatusNode( statusNode, false );
			}
		}

		/// <summary>
		/// Changes the caller's dictionary in place when a correlated status overrides a value.
		/// Only items that exist locally as Completed are overridden, and correlated-only items are
		/// not added. Example: local {A: Completed, B: Error} with correlated {A: RunInProgress, C:
		/// Error} gives {A: RunInProgress, B: Error}.
		/// </summary>
		public void WriteStatus( string status, IDictionary<string, string> itemToStatusMap )
		{
			Trace.TraceInformation( $"Status is {status}. Item statuses are {string.Join( ", ", itemToStatusMap.Select( i => i.Key + " = " + i.Value ) )}" );

			using ( var statusNode = GetOrCreateMonitoringNode( true ) )
			{
				WriteCurrentDateTime( statusNode );

				WriteMainStatus( statusNode, status );

				var correlatedItemStatuses = GetCorrelatedItemStatuses( );

				foreach ( var correlatedItemStatus in correlatedItemStatuses )
				{
					string localStatus;
					if ( itemToStatusMap.TryGetValue( correlatedItemStatus.Key, out localStatus ) 
						&& localStatus == Completed )
					{
						itemToStatusMap[ correlatedItemStatus.Key ] = correlatedItemStatus.Value;
						Trace.TraceWarning( $"Item {correlatedItemStatus.Key } has local status '{localStatus}' but is initiated in another VMA instance. Status is replaced by '{correlatedItemStatus.Value}'" );
					}
				}

				// Existing item children are removed first, so the stored items match this map
				// exactly.
				WriteItemStatuses( statusNode, itemToStatusMap );
				StoreStatusNode( statusNode, true );
			}
		}

		/// <summary>
		/// Does not create the node; when none exists there is nothing to clear or store.
		/// </summary>
		public void ClearStatus( )
		{
			using ( var statusNode = GetOrCreateMonitoringNode( false ) )
			{
				if ( statusNode != null )
				{
					ClearDateTime( statusNode );
					ClearStatus( statusNode );
					ClearItemStatuses( statusNode );
					StoreStatusNode( statusNode, true );
				}
			}
		}

		/// <summary>
		/// All outputs stay null when the node is absent; when it exists, the item map is non-null
		/// but the status and time may be null.
		/// </summary>
		private void GetOldStatus( string statusNodeName, out string status, out string statusDateTime, out Dictionary<string, string> itemToStatusMap )
		{
			status = null;
			itemToStatusMap = null;
			statusDateTime = null;

			using ( IACNode monitoringNode = GetOrCreateMonitoringNode( statusNodeName, false ) )
			{
				if ( monitoringNode != null )
				{
					status = GetMainStatus( monitoringNode );
					statusDateTime = GetDateTime( monitoringNode );
					itemToStatusMap = GetItemStatuses( monitoringNode );
				}
			}
		}

		private IACNode GetOrCreateMonitoringNode( bool createIfNotExists )
		{
			return GetOrCreateMonitoringNode( statusNodeName, createIfNotExists );
		}

		/// <summary>
		/// The collector node is disposed on return, while the returned child belongs to the
		/// caller. Returns null when the child is missing and createIfNotExists is false.
		/// </summary>
		private IACNode GetOrCreateMonitoringNode( string statusNodeName, bool createIfNotExists )
		{
			using ( IACNode collectorNode = GetOrCreateCollectorNode( ) )
			{
				IACNode monitoringNode = GetOrCreateChildNodeByName( collectorNode, statusNodeName, createIfNotExists );
				return monitoringNode;
			}
		}

		private IACNode GetOrCreateCollectorNode( )
		{
			var configServer = configServerProvider.Get( );
			var collectorPath = CollectorConfigStorePaths.CollectorsRootPath + CollectorConfigStorePaths.CollectorGuid + "/" + moId;

			var collectorNode = configServer.RetrieveByPath( collectorPath );
			return collectorNode;
		}

		private void StoreStatusNode( IACNode statusNode, bool createOrUpdate )
		{
			// true stores with esmUpdate; false uses the enum's default value.
			configServerProvider.Get().Store( statusNode, createOrUpdate ? EnumStoreMode.esmUpdate : default( EnumStoreMode ) );
			TraceHelper.TraceDebug( "Stored status node: \n " + statusNode.ToStringPresentation(true) );
		}

		private static void WriteCurrentDateTime( IACNode statusNode )
		{
			// Uses UTC and the invariant culture in the GetDateTimeFormat pattern: day first,
			// 24-hour clock, milliseconds.
			var currentDateTime = DateTime.UtcNow.ToString( GetDateTimeFormat( ), CultureInfo.InvariantCulture );
			SetDateTime( statusNode, currentDateTime );
		}

		private static void SetDateTime( IACNode statusNode, string status )
		{
			statusNode.SetAttribute( GetDateTimeAttributeName( ), status );
		}

		/// <summary>
		/// The Items child is created when missing.
		/// </summary>
		private static void WriteItemStatuses( IACNode statusNode, IDictionary<string, string> itemToStatusMap )
		{
			using ( var itemsStatusNode = GetOrCreateChildNodeByName( statusNode, GetItemStatusNodeName(), true ) )
			{
				ClearChildNodes( itemsStatusNode );

				foreach ( KeyValuePair<string, string> item in itemToStatusMap )
				{
					WriteItemStatus( itemsStatusNode, item.Key, item.Value );
				}
			}
		}

		private static void WriteItemStatus( IACNode itemsStatusNode, string itemName, string itemStatus )
		{
			using ( var itemStatusNode = GetOrCreateChildNodeByName( itemsStatusNode, itemName, true ) )
			{
				WriteMainStatus( itemStatusNode, itemStatus );
			}
		}

		private static void WriteMainStatus( IACNode statusNode, string status )
		{
			statusNode.SetAttribute( GetStatusAttributeName( ), status );
		}

		private static void ClearStatus( IACNode node )
		{
			RemoveAttribute( node, GetStatusAttributeName( ) );
		}

		private static void ClearDateTime( IACNode node )
		{
			RemoveAttribute( node, GetDateTimeAttributeName( ) );
		}

		private static void ClearItemStatuses( IACNode node )
		{
			RemoveChildIfExists( node, GetItemStatusNodeName( ) );
		}

		/// <summary>
		/// Returns null for a null node or a missing Status attribute.
		/// </summary>
		private static string GetMainStatus( IACNode statusNode )
		{
			if ( statusNode == null )
			{
				return null;
			}

			var statusAttribute = statusNode.CheckAttribute( GetStatusAttributeName( ) );
			if ( statusAttribute == null )
			{
				return null;
			}

			return statusAttribute.GetString( );
		}

		private static string GetDateTime( IACNode statusNode )
		{
			if ( statusNode == null )
			{
				return null;
			}

			var statusAttribute = statusNode.CheckAttribute( GetDateTimeAttributeName( ) );
			if ( statusAttribute == null )
			{
				return null;
			}

			return statusAttribute.GetString( );
		}

		/// <summary>
		/// Gives an empty map when the Items child is absent; an item without a Status attribute
		/// maps to null. statusNode itself is not null-checked here.
		/// </summary>
		private static Dictionary<string, string> GetItemStatuses( IACNode statusNode )
		{
			using ( var itemsStatusNode = GetOrCreateChildNodeByName( statusNode, GetItemStatusNodeName(), false ) )
			{
				var itemStatuses = itemsStatusNode?.ChildrenDict.ToDictionary( k => k.Key, 
					v => v.Value.CheckAttribute( GetStatusAttributeName() )?.GetString());

				return itemStatuses ?? new Dictionary<string, string>( );
			}
		}

		/// <summary>
		/// An existing child is returned whatever the flag; a child is added only when it is
		/// missing and creation is allowed.
		/// </summary>
		private static IACNode GetOrCreateChildNodeByName( IACNode parentNode, string childName, bool createIfNotExists )
		{
			var node = parentNode.CheckChildByName( childName );
			if ( node != null || !createIfNotExists )
			{
				return node;
			}

			node = parentNode.AddChild( childName );
			return node;
		}

		private static void RemoveAttribute( IACNode node, string attributeName )
		{
			var attribute = node.CheckAttribute( attributeName );
			if ( attribute != null )
			{
				node.DeleteAttribute( attributeName );
			}
		}

		private static void RemoveChildIfExists( IACNode parentNode, string childName )
		{
			// The child handle is disposed after removal.
			using ( var childNode = parentNode.CheckChildByName( childName ) )
			{
				if ( childNode != null )
				{
					parentNode.RemoveChild( childNode );
				}
			}
		}

		private static void ClearChildNodes( IACNode node )
		{
			// Removing index 0 until ChildCount reaches zero empties the node even though indices
			// shift after each removal.
			while ( node.ChildCount > 0 )
			{
				node.RemoveChildByIndex( 0 );
			}
		}

		private static Dictionary<string, string> ToStringDictionary( IDictionary<string, CollectResult> itemToCollectResultMap )
		{
			return itemToCollectResultMap.ToDictionary( i => i.Key, i => ToString( i.Value ) );
		}

		/// <summary>
		/// CollectResult is tested as a flags value, so Cancelled may be combined with other flags.
		/// </summary>
		private static bool IsCancelled( CollectResult result )
		{
			return result.HasFlag( CollectResult.Cancelled );
		}

		/// <summary>
		/// Any result without the Error flag, including one with Cancelled set, maps to Completed;
		/// callers check cancellation first.
		/// </summary>
		private static string ToString( CollectResult result )
		{
			if ( result.HasFlag( CollectResult.Error ) )
			{
				return Error;
			}

			return Completed;
		}

		/// <summary>
		/// Stored statuses are compared by string equality with these values.
		/// </summary>
		public static string RunInProgress => CollectorStatus.RunInProgress;

		public static string Completed => CollectorStatus.Completed;

		public static string Error => CollectorStatus.Error;

		public static string Warning => CollectorStatus.Warning;

		private static string GetDateTimeFormat( )
		{
			return "dd.MM.yyyy HH:mm:ss.fff";
		}

		private static string GetStatusAttributeName( )
		{
			return "Status";
		}

		private static string GetDateTimeAttributeName( )
		{
			return "DateTime";
		}

		/// <summary>
		/// Node names offered to callers; this class refers to none of them itself.
		/// </summary>
		public static string DefaultStatusNodeName => "Default";

		public static string SITStatusNodeName => "SIT";

		public static string SITUploadStatusNodeName => "SitUpload";

		public static string SummariesStatusNodeName => "Summaries";

		public static string StatisticStatusNodeName => "Statistics";

		private static string GetItemStatusNodeName( )
		{
			return "Items";
		}

		/// <summary>
		/// Also the timeout of the cancellation-token wait, so cancelling ends the wait early.
		/// </summary>
		private static TimeSpan GetStatusUpdateInterval( )
		{
			return TimeSpan.FromMinutes( 1 );
		}

		private readonly string moId;
		private string statusNodeName;
		private string[] correlatedStatusNodeNames;

		private readonly string initialStatus;
		private readonly string initialStatusDateTime;
		/// <summary>
		/// Overwritten in the constructor by GetOldStatus, so it can become null.
		/// </summary>
		private readonly Dictionary<string, string> initialItemsStatus = new Dictionary<string, string>( );

		private readonly object thisLock;
		/// <summary>
		/// Set under the lock, and checked under it by the update thread on each pass.
		/// </summary>
		private volatile bool isStarted;
		private readonly CancellationToken cancellationToken;
		private volatile int lastStatusUpdateCount;
		private volatile int updateCount;
		/// <summary>
		/// Holds the enum's zero value until SetUpdateMode is called.
		/// </summary>
		private UpdateStatusMode updateMode;

		private readonly IProvider<IConfigServer> configServerProvider;
	}
}

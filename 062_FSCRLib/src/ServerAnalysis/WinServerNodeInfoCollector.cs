/*
 * Builds a BaseNode describing a Windows server. It reads domain SIDs and the DNS name through an
 * LSA policy, then, when a primary domain exists, looks the computer up in Active Directory for
 * its SID and NetBIOS name and checks its SPNs. A cluster SPN replaces the node with a ClusterNode
 * carrying the cluster name. Calls that may block run through HangingMethodWrapper with the shared
 * timeout. Failures never stop collection: each goes to the IExceptionListener and leaves the
 * affected fields unset.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Permissions;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using FSCRLib.ClusterManagement;
using System.Security.Principal;
using FSCRLib.Impl;
using Ellavan.Utils;
using Ellavan.Utils.ServerAnalysis;

namespace FSCRLib.ServerAnalysis
{
	internal class WinServerNodeInfoCollector : INodeInfoCollector
	{
		protected const int timeout = 30; //hanging method wrapper timeout in sec

		protected INodeServerInfoProvider insip;

		public WinServerNodeInfoCollector( INodeServerInfoProvider insip )
		{
			this.insip = insip;
		}

		/// <summary>
		/// Order matters: the AD step reads the SIDs and DNS name set by CollectNodeDomainInfo. The
		/// NetBIOS lookup at the end runs only when no server SID was found, including when there
		/// is no primary domain.
		/// </summary>
		public virtual BaseNode CollectNodeInfo( string serverName, System.Net.NetworkCredential cr, IExceptionListener il)
		{
			BaseNode node = new BaseNode();
			node.ServerData.ServerName = serverName;

			CollectNodeDomainInfo( node, cr, il );

			if( node.ServerData.PrimaryDomainSid != null )
				CollectNodeAdInfo( ref node, cr, il );
				
			if( node.ServerData.ServerSid == null )
				try{ 
					HangingMethodWrapper err = new HangingMethodWrapper( 
						new Executable(()=>
						{
							node.ServerData.NetBiosName = ServerHelper.GetServerNetBiosName( serverName );
						}),
						timeout );
					err.Execute();
				}
				catch( Exception ex )
				{
					il.OnError( new NetbiosNameException( ex ) );
				}

			return node;
		}

		protected virtual void CollectNodeDomainInfo( BaseNode node, System.Net.NetworkCredential cr, IExceptionListener il )
		{			
			LsaPolicy lsaPolicy = null;	
			try
			{
				lsaPolicy = new LsaPolicy( node.ServerData.ServerName );
				// The handle access runs under the timeout wrapper before the three queries below,
				// and each query has its own catch so one failure still lets the others run.
				HangingMethodWrapper hmw = new HangingMethodWrapper( 
					new Executable(()=>
						{
							IntPtr handle = lsaPolicy.DangerousGetHandle();
						}),
					timeout );
				hmw.Execute();
				try
				{
					node.ServerData.AccountDomainSid = ServerHelper.GetAccountDomainSid( lsaPolicy );
				}
				catch( Exception ex )
				{
					il.OnError( new AccountDomainSidException( ex ) );
				}
				try
				{
					node.ServerData.PrimaryDomainSid = ServerHelper.GetPrimaryDomainSid( lsaPolicy );
				}
				catch( Exception ex )
				{
					il.OnError( new PrimaryDomainSidException( ex ) );
				}
				try
				{
					node.ServerData.DomainDnsName = ServerHelper.GetDomainDnsName( lsaPolicy );
				}
				catch( Exception ex )
				{
					il.OnError( new PrimaryDomainException( ex ) );
				}
			}
			catch( Exception ex )
			{
				il.OnError( new AccountDomainSidException( ex ) );
				il.OnError( new PrimaryDomainSidException( ex ) );
				il.OnError( new PrimaryDomainException( ex ) );
			}
			finally
			{
				if(lsaPolicy != null)
					lsaPolicy.Dispose();
			}
		}

		[SecurityPermission(SecurityAction.Demand, UnmanagedCode=true)]
		protected virtual void CollectNodeAdInfo( ref BaseNode node, System.Net.NetworkCredential cr, IExceptionListener il )
		{
			// Without a domain DNS name, neither the suffix trim nor the domain search can be
			// built.
			if( string.IsNullOrEmpty( node.ServerData.DomainDnsName ) )
				return;
			string name;
			// Strips the domain suffix case-insensitively to get the short name, e.g. server
			// "a.b.c" with domain "B.C" gives "a"; a name without that suffix is used whole.
			if (node.ServerData.ServerName.EndsWith(@"." + node.ServerData.DomainDnsName, StringComparison.OrdinalIgnoreCase))
			{
				name = node.ServerData.ServerName.Remove(node.ServerData.ServerName.Length - (@"." + node.ServerData.DomainDnsName).Length);
			}
			else
				name = node.ServerData.ServerName;

			bool supportsDFS = false;

			try
			{
				System.Collections.ICollection col;
				// Equal account and primary domain SIDs make the search go by server name,
				// otherwise by a Domain directory context for the DNS name; both result types are
				// walked as ICollection.
				if( node.ServerData.AccountDomainSid == node.ServerData.PrimaryDomainSid )
				{
					SearchResultEntryCollection serverObject = 
						ADHelper.SearchByCanonicalName( name, node.ServerData.ServerName );
					col = serverObject; 
				}
				else
				{
					SearchResultCollection serverObject =
						ADHelper.SearchByCanonicalName( name, System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, node.ServerData.DomainDnsName );
					col = serverObject;
				}
				foreach( object entry in col )
				{					
					System.Collections.IDictionary attributes = ServerHelper.GetAttributes( entry );
					node.ServerData.ServerSid = ServerHelper.GetObjectSidProperty( attributes );



					node.ServerData.NetBiosName = name;
					List<string> spnPropertyList = new List<string>( ServerHelper.GetSpnProperty( attributes ) );
					foreach( string spn in spnPropertyList )
					{
						// The cluster SPN format with an empty argument acts as a prefix; a
						// matching SPN on any returned entry marks the node for the cluster check.
						if( 
							spn.StartsWith( string.Format( Tools.Constants.Cluster.spnMSServerCluster, string.Empty), StringComparison.OrdinalIgnoreCase ) )
						{
							supportsDFS = true;
						}
					}
				}
				// No entry matched the trimmed name, so the NetBIOS name is fetched under the
				// timeout and the same search is retried with it, taking only the SID.
				if( col.Count == 0 )
				{
					try
					{
						string netbiosName = null;
						string serverName = node.ServerData.ServerName;
						HangingMethodWrapper hmw = new HangingMethodWrapper(
							new Executable(()=>
							{
								netbiosName = ServerHelper.GetServerNetBiosName( serverName );
							}),
							timeout);
						hmw.Execute();
						node.ServerData.NetBiosName = netbiosName;
					}
					catch( Exception ex )
					{
						il.OnError( new NetbiosNameException( ex ) );
					}
					if( !string.IsNullOrEmpty( node.ServerData.NetBiosName ) )
					{
						name = node.ServerData.NetBiosName;
						if( node.ServerData.AccountDomainSid == node.ServerData.PrimaryDomainSid )
						{
							col = ADHelper.SearchByCanonicalName( name, node.ServerData.ServerName );
						}
						else
						{
							col = ADHelper.SearchByCanonicalName( name, System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, node.ServerData.DomainDnsName );
						}
						foreach( object entry in col )
						{					
							node.ServerData.ServerSid = ServerHelper.GetObjectSidProperty( ServerHelper.GetAttributes( entry ) );
						}
					}
				}

			}
			catch( Exception ex )
			{
				// A search failure is reported, but the cluster check below still runs if an
				// earlier entry set supportsDFS.
				il.OnError( new AdLookupException( node.ServerData.ServerName, node.ServerData.DomainDnsName, ex ) );
			}
			//inspect for any cluster environment
			if( supportsDFS )
			{
				try
				{
					// The ref parameter lets the ClusterNode replace the caller's BaseNode.
					node = dom( node, cr, il );
				}
				catch( Exception ex )
				{
					il.OnError( ex );
				}
			}
		}

        /// <summary>
        /// Wraps the node in a ClusterNode and asks Cluster for the cluster owning its NetBIOS
        /// name; credentials are forwarded only when given and CheckWmiLocalHost returns false.
        /// </summary>
        private ClusterNode dom( BaseNode node, System.Net.NetworkCredential cr, IExceptionListener il )
        {
            ClusterNode cn = new ClusterNode( node );
            System.Net.NetworkCredential cr1 = null;
            if (cr != null)
            {
                if (!ServerHelper.CheckWmiLocalHost(node.ServerData.ServerName, cr))
                    cr1 = cr;
            }
            Cluster cluster = Cluster.FindClusterNameByResource( node.ServerData.NetBiosName, node.ServerData.DomainDnsName,
                                                                 cr1, DiscoveryMethod.RapAndLdap, il );
            if (cluster != null)
            {
                cn.ClusterName = cluster.ClusterName;
                Tracer.TraceFormatInfo("Computer '{0}' is member of cluster '{1}'.", node.ServerData.ServerName,
                                        cn.ClusterName );
                // The NetBIOS name is added as a resource unless IsW2K3 is true.
                if (!cn.IsW2K3())
                    cn.AddResource(node.ServerData.NetBiosName, cr1);
            }
            return cn;
        }
	}
}

/*
 * Filter for share events that rewrites the server part of an event's object name to this node's
 * server name when that part names this node.
 */
using System;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.ServerAnalysis;
using FSCRLib.ShareAnalysis;
using FSCRLib.Properties;
namespace FSCRLib.EventAnalysis
{
	internal class FileShareModifyFilter : AlteringFilter<FileShareModifyEvent>
	{
		private FileShareModifyFilter.FilterCore core;
		public FileShareModifyFilter(BaseNode node)
		{
			this.core = new FileShareModifyFilter.FilterCore(node);
		}
		/// <summary>
		/// The same core is returned on every call, so all conveyers made from one filter share it;
		/// the core keeps only the node and a comparer.
		/// </summary>
		protected override AlteringFilter<FileShareModifyEvent>.IFilterCore CreateFilterCore()
		{
			return this.core;
		}
		private sealed class FilterCore : AlteringFilter<FileShareModifyEvent>.IFilterCore
		{
			private BaseNode node;
			private NodeComparer1 nodeComparer = new NodeComparer1();
			public FilterCore(BaseNode node)
			{
				this.node = node;
			}
			public bool Mangle(ref FileShareModifyEvent shareEvent)
			{
				string serverPart = ShareHelper.GetServerPart (shareEvent.ObjectName);
				string serverName = null;
				// Since && binds tighter than ||, this matches either the all-storage target on an
				// event for an equal node, or a server part equal to the node's NetBIOS name
				// ignoring case.
				if (serverPart == TechnicalResources.TaskTarget_AllStorage && this.nodeComparer.Equals (shareEvent.Node, this.node) || StringComparer.OrdinalIgnoreCase.Equals (serverPart, this.node.ServerData.NetBiosName))
				{
					serverName = this.node.ServerData.ServerName;
					shareEvent.ObjectName = Funcs.ReplaceCI (shareEvent.ObjectName, serverPart, serverName, 1);
					return true;
				}
				return false;
			}
		}
	}
}

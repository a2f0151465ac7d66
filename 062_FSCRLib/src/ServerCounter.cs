/*
 * Gathers BaseNode objects in a HashSet20 compared by NodeComparer3, locking the set around each
 * Put and around reading Keys so several threads can add nodes.
 */
using System.Collections;
using System.Collections.Generic;
using FSCRLib.ServerAnalysis;
using FSCRLib.Streams.Util;

namespace FSCRLib
{
	/// <summary>
	/// Counter of BaseNode having unique hash code
	/// </summary>
	internal class ServerCounter
	{
		private HashSet20<BaseNode> servers = new HashSet20<BaseNode>( new NodeComparer3() );

		public ServerCounter()
		{
		}

		internal void Add( BaseNode b )
		{ 
			lock( servers )
			{
				servers.Put( b );
			}
		}

		internal ICollection<BaseNode> Items
		{
			get
			{
				lock( servers )
				{
					return servers.Keys;
				}
			}
		}
	}
}

using System;

using Ellavan.AuditCore.NodeSerialization;
using Ellavan.AuditCore.Internal;
using Ellavan.AuditCore.Internal.NodeSerialization;

namespace Ellavan.AuditCore
{
    /// <summary>
    /// Entry point for building nodes, wrapping native node handles and making serializers and
    /// deserializers for a chosen format.
    /// </summary>
    public class ACNodeFactory
    {
		/// <summary>
		/// create empty (not linked) node
		/// </summary>
		public static IACNode CreateNode()
        {
            return new Internal.ACNode();
		}

		/// <summary>
		/// create empty (not linked) node (with name)
		/// </summary>
		/// <param name="name">node's tag name</param>
		public static IACNode CreateNode(string name)
		{
			return new Internal.ACNode(name);
		}

		/// <summary>
		/// create empty (not linked) node (with name and type)
		/// </summary>
		/// <param name="name">node's tag name</param>
		/// <param name="type">node's type value</param>
		public static IACNode CreateNode(string name, string type)
		{
			return new Internal.ACNode(name, type);
		}

		/// <summary>
		/// Caller holds ownership of node object
		/// </summary>
		/// <param name="pNode">node's address</param>
		/// <param name="bTakesOwnership">If true, this implies memory object was allocated by compatible external utility, 
		/// otherwise it should have been allocated by this assembly</param>
		public static IACNode MakeNodeWrap(IntPtr pNode, bool bTakesOwnership)
		{
			// The same flag goes both into the new handle and into the wrapper, so the two never
			// disagree about who releases the native node.
			return MakeNodeWrap(new ACNodeHandle(pNode, bTakesOwnership), bTakesOwnership);
		}

		public static IACNode MakeNodeWrap(ACNodeHandle hNode)
		{
			// Without an explicit flag, the wrapper does not take ownership and the caller stays
			// responsible for the handle.
			return MakeNodeWrap(hNode, false);
		}

		public static IACNode MakeNodeWrap(ACNodeHandle hNode, bool bTakesOwnership)
		{
			// An invalid or closed handle is rejected here, before any wrapper is built around it.
			if (hNode.IsInvalid || hNode.IsClosed)
			{
				Hrx.ThrowInvalidArg();
			}

			return new Internal.ACNode(hNode, bTakesOwnership);
		}

		/// <summary>
		/// The callback receives the serialized output; the overload below passes null instead.
		/// </summary>
		public static IACNodeSerializer MakeSerializer(NodeSerializationFormat nsf, StreamWriterCallback_t writerCb)
		{
			return new ACDataNodeSerializer(nsf, writerCb);
		}

		public static IACNodeSerializer MakeSerializer(NodeSerializationFormat nsf)
		{
			return new ACDataNodeSerializer(nsf, null);
		}

		/// <summary>
		/// The callback supplies the input to deserialize; the overload below passes null instead.
		/// </summary>
		public static IACNodeDeserializer MakeDeserializer(NodeSerializationFormat nsf, StreamReaderCallback_t readerCb)
		{
			return new ACDataNodeDeserializer(nsf, readerCb);
		}

		public static IACNodeDeserializer MakeDeserializer(NodeSerializationFormat nsf)
		{
			return new ACDataNodeDeserializer(nsf, null);
		}
    };// ACNodeFactory
}

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SCMLib.DataCollecting.DNS_Api
{
	public partial class DnsRecord
	{
		/// <summary>
		/// A node as the server's enumeration lists it: its name and child count, and its records.
		/// </summary>
		private sealed class EnumeratedNode
		{
			public string Name;
			public int ChildCount;
			public List<DnsRecord> Records = new List<DnsRecord>();
		}

		private static int Align4(int value)
		{
			return (value + 3) & ~3;
		}

		/// <summary>
		/// Reads the nodes of one enumeration call. The buffer is a run of nodes, each a header with
		/// the node name, padded to four bytes, followed by its records (each a header and its data,
		/// padded to four bytes).
		/// </summary>
		private static List<EnumeratedNode> ReadNodes(IntPtr handle, string zone, string nodeName, DnsType type, RecordSelectFlag flag)
		{
			IntPtr buffer;
			int length;
			int err = NativeMethods.EnumRecords(handle, zone, nodeName, null, type, flag, out buffer, out length);
			if (err != 0)
				Marshal.ThrowExceptionForHR(err);
			var nodes = new List<EnumeratedNode>();
			try
			{
				int nameOffset = (int)Marshal.OffsetOf(typeof(NodeHeader), "nameLength");
				int offset = 0;
				while (offset < length)
				{
					IntPtr nodePtr = new IntPtr((long)buffer + offset);
					NodeHeader header = dnsRecord<NodeHeader>(nodePtr);
					var node = new EnumeratedNode { ChildCount = header.ChildCount };
					byte[] name = new byte[header.NameLength];
					Marshal.Copy(new IntPtr((long)nodePtr + nameOffset + 1), name, 0, name.Length);
					node.Name = System.Text.Encoding.UTF8.GetString(name).TrimEnd('\0');
					offset += Align4(Math.Max((int)header.Length, nameOffset + 1 + name.Length));
					for (int i = 0; i < header.RecordCount && offset < length; i++)
					{
						IntPtr recordPtr = new IntPtr((long)buffer + offset);
						RecordHeader recordHeader = dnsRecord<RecordHeader>(recordPtr);
						string fullName = string.IsNullOrEmpty(node.Name) ? nodeName : node.Name;
						node.Records.Add(ReadRecord(recordPtr, recordHeader, fullName, zone));
						offset += Align4(RecordHeader.Size + recordHeader.DataLength);
					}
					nodes.Add(node);
				}
			}
			finally
			{
				if (buffer != IntPtr.Zero)
					Marshal.FreeHGlobal(buffer);
			}
			return nodes;
		}

		/// <summary>
		/// The records of a node; with children, those of the nodes below it too.
		/// </summary>
		private static IEnumerable<DnsRecord> EnumerateRecords(IntPtr handle, string zone, string nodeName, bool children)
		{
			RecordSelectFlag flag = RecordSelectFlag.AuthorityData | (children ? 0 : RecordSelectFlag.NoChildren);
			foreach (EnumeratedNode node in ReadNodes(handle, zone, nodeName, DnsType.None, flag))
				foreach (DnsRecord record in node.Records)
					yield return record;
		}

		/// <summary>
		/// The items below a container: a record item for each record of its own node, and a domain
		/// for each child node (read when the domain is walked).
		/// </summary>
		private static IEnumerable<DNSItem2> EnumerateRecords(IntPtr handle, DNSContainer2 container, DnsType type, RecordSelectFlag flag)
		{
			// A zone and the pseudo zones are enumerated from their root node.
			bool isZoneRoot = container.ContainerName == container.ZoneName;
			string nodeName = isZoneRoot ? "@" : container.ContainerName;
			foreach (EnumeratedNode node in ReadNodes(handle, container.ZoneName, nodeName, type, flag))
			{
				bool isSelf = string.IsNullOrEmpty(node.Name) || node.Name == "@" || node.Name == nodeName;
				if (isSelf)
				{
					foreach (DnsRecord record in node.Records)
						yield return new DNSRecord2(container, record) { handler = container.handler };
				}
				else
				{
					string childName = node.Name + Constants.NodeSeparator + (isZoneRoot ? container.ZoneName : container.ContainerName);
					yield return new DNSDomain2(container, childName);
				}
			}
		}
	}
}

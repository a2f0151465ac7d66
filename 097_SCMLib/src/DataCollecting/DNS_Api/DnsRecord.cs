/*
 * Reads DNS records from a DNS server through native calls and turns each record's raw bytes into
 * a DnsRecord, which is a keyed bag of values. Both GetRecords overloads open a server handle with
 * NativeMethods._ctor, pass records from EnumerateRecords through lazily, and release the handle
 * in a finally block when enumeration ends. ReadRecord copies the bytes that follow a native
 * RecordHeader. GetRecord then parses them by record type with a BinaryReader, stores each field
 * under a Constants key, and adds shared keys for name, TTL, type, zone and display text.
 * DumpDnsData and ToString build the text forms from the stored values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections;

namespace SCMLib.DataCollecting.DNS_Api
{
	public partial class DnsRecord	{
				
		/// <summary>
		/// Code outside this class and its derived types cannot construct a record directly, so
		/// records here come from GetRecord, which fills the keys.
		/// </summary>
		protected DnsRecord()		{
		}

		/// <summary>
		/// Holds the joined data fields of the record. It is set once in GetRecord's switch and
		/// read by ToString.
		/// </summary>
		private string dataText;

		/// <summary>
		/// Getting a key that was never set throws KeyNotFoundException, because this reads the
		/// dictionary directly. Setting a key adds it or replaces its value.
		/// </summary>
		public object this[string key] {
			get {
				return data[key];
			}
			set {
				data[key] = value;
			}
		}

		/// <summary>
		/// Get DNS Records of a zone node from a DNS server.
		/// </summary>
		/// <param name="server">DNS server</param>
		/// <param name="zone">Zone name</param>
		/// <param name="nodeName">Node name</param>
		/// <returns></returns>
		public static IEnumerable<DnsRecord> GetRecords(string server, string zone, string nodeName)		{
			// The native call fills this handle. It must be passed to NativeMethods.Finalizer once
			// enumeration stops.
			IntPtr handle;

			//open the server.
			int err = NativeMethods._ctor(server, out handle);

			// A nonzero code is turned into an exception before any record is read, so the finally
			// below never sees a handle that failed to open.
			if (err != 0)
				Marshal.ThrowExceptionForHR(err);

			// As an iterator, none of this body runs until the caller starts enumerating. The
			// finally runs when the loop completes, when the enumerator is disposed early, or when
			// an exception is thrown.
			try
			{
				foreach (DnsRecord record in EnumerateRecords(handle, zone, nodeName, false))
				{
					// GetRecord stores the full text as the zone followed by the record separator.
					// Here the server and another separator are put in front, so the value reads
					// server, separator, zone, separator.
					object fullText = record[Constants.FullTextKey];
					record[Constants.FullTextKey] = server + Constants.RecordSeparator + (fullText == null ? null : fullText.ToString());
					yield return record;
				}
			}
			finally
			{
				// Releases the native server handle even if the caller stops the foreach early or
				// parsing throws.
				NativeMethods.Finalizer(handle);
			}
		}

		private string DataText {
			get {
				return dataText;
			}
		}

		private void SetDataText(string text) {
			this.dataText = text;
		}

		/// <summary>
		/// Backing store for the indexer. Every parsed field and every shared key (name, TTL, type,
		/// zone, text) lives here.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, object> data = new Dictionary<string, object>();
		/// <summary>
		/// Live view of the keys currently set. It reflects later indexer writes without being
		/// fetched again.
		/// </summary>
		public Dictionary<string, object>.KeyCollection Keys {
			get {
				return ((Dictionary<string, object>)data).Keys;
			}
		}
		/// <summary>
		/// Get DNS Records for a DNS node.
		/// </summary>
		/// <param name="container">DNS container</param>
		/// <param name="type">Type of DNS Records</param>
		/// <param name="flag">DNS Record query flag.</param>
		/// <returns></returns>
		internal static IEnumerable<DNSItem2> GetRecords(DNSContainer2 container, DnsType type, RecordSelectFlag flag)		{
			// Same open, enumerate and release pattern as the server and zone overload, but it
			// uses the container's host. Items are passed through without changing their text.
			IntPtr result;

			//open the server.
			int err = NativeMethods._ctor(container.Host, out result);

			if (err != 0)
				Marshal.ThrowExceptionForHR(err);

			try
			{
				//try to read results.								
				foreach (var item in EnumerateRecords(result, container, type, flag))
				{
					//return it.
					yield return item;
				}
			}
			finally
			{
				// Runs when enumeration ends or the enumerator is disposed, which frees the handle
				// opened from container.Host.
				NativeMethods.Finalizer(result);
			}
		}

		/// <summary>
		/// Builds a record from the data that follows a record header in native memory.
		/// </summary>
		/// <param name="record"></param>
		/// <param name="header"></param>
		/// <param name="name"></param>
		/// <param name="zone"></param>
		/// <returns></returns>
		private static DnsRecord ReadRecord(IntPtr record, RecordHeader header, string name, string zone)
		{
			// DataLength from the native header gives the payload size. Casting it to int keeps
			// the array allocation within the ushort range.
			byte[] buffer = new byte[(int)header.DataLength];
			// The payload starts right after the header, so the source address is the record
			// pointer plus RecordHeader.Size, which comes from Marshal.SizeOf and includes any
			// padding.
			Marshal.Copy(new IntPtr((long)record + RecordHeader.Size), buffer, 0, buffer.Length);
			return GetRecord(buffer, header.RecordType, header.TtlSeconds, name, zone);
		}

		/// <summary>
		/// Parses the raw record data of the given type.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="type"></param>
		/// <param name="ttl"></param>
		/// <param name="name"></param>
		/// <param name="zone"></param>
		/// <returns></returns>
		internal static DnsRecord GetRecord(byte[] data, DnsType type, int ttl, string name, string zone)
		{
			// Each case below reads its fields in wire order with BinaryReader, which reads
			// multi-byte integers in little-endian order. It then calls SetDataText with the keys
			// to show, in display order.
			DnsRecord record = new DnsRecord();
			using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
			{
				switch (type)
				{
					case DnsType.A:
						record[Constants.AddressKey] = new IPAddress(reader.ReadBytes(4));
						record.SetDataText(DumpDnsData(record, new string[] { Constants.AddressKey }));
						break;
					case DnsType.AAAA:
					{
						// When fewer than 16 bytes remain, the copy only fills the front of this
						// array and the remaining bytes stay zero.
						byte[] address = new byte[16];
						new BinaryWriter(new MemoryStream(address)).Write(reader.ReadBytes(16));
						record[Constants.AddressKey] = new IPAddress(address);
						record.SetDataText(DumpDnsData(record, new string[] { Constants.AddressKey }));
						break;
					}
					case DnsType.MX:
					case DnsType.AFSDB:
					case DnsType.RT:
					{
						// MX, AFSDB and RT share this layout: a 16-bit preference followed by a
						// length-prefixed name.
						short preference = reader.ReadInt16();
						record[Constants.PreferenceKey] = preference;
						record[Constants.ExchangeKey] = Fullname(ReadString(reader));
						record.SetDataText(DumpDnsData(record, new string[] { Constants.PreferenceKey, Constants.ExchangeKey }));
						break;
					}
					case DnsType.ATMA:
					{
						byte format = reader.ReadByte();
						byte[] address = readToEnd(reader);
						record[Constants.FormatKey] = format;
						// A format byte of 1 keeps the address as ASCII text. Any other format is
						// shown as dash-separated hex, for example bytes 47 00 becomes "47-00".
						if (format == 1)
							record[Constants.AtmAddressKey] = Encoding.ASCII.GetString(address);
						else
							record[Constants.AtmAddressKey] = BitConverter.ToString(address);
						record.SetDataText(DumpDnsData(record, new string[] { Constants.FormatKey, Constants.AtmAddressKey }));
						break;
					}
					case DnsType.NAPTR:
						record[Constants.OrderKey] = reader.ReadInt16();
						record[Constants.PreferenceKey] = reader.ReadInt16();
						record[Constants.FlagsKey] = ReadString(reader);
						record[Constants.ServiceKey] = ReadString(reader);
						record[Constants.RegularExpressionKey] = ReadString(reader);
						record[Constants.ReplacementKey] = Fullname(ReadString(reader));
						record.SetDataText(DumpDnsData(record, new string[] { Constants.OrderKey, Constants.PreferenceKey, Constants.FlagsKey, Constants.ServiceKey, Constants.RegularExpressionKey, Constants.ReplacementKey }));
						break;
					case DnsType.NS:
					case DnsType.MD:
					case DnsType.MF:
					case DnsType.CNAME:
					case DnsType.MB:
					case DnsType.MG:
					case DnsType.MR:
					case DnsType.PTR:
					case DnsType.DNAME:
						record[Constants.ValueKey] = Fullname(ReadString(reader));
						record.SetDataText(DumpDnsData(record, new string[] { Constants.ValueKey }));
						break;
					case DnsType.X25:
					case DnsType.LOC:
						// Trailing NUL characters are cut from the text. The name-type cases above
						// instead go through Fullname, which also appends the node separator.
						record[Constants.ValueKey] = ReadString(reader).TrimEnd('\0');
						record.SetDataText(DumpDnsData(record, new string[] { Constants.ValueKey }));
						break;
					case DnsType.TEXT:
					{
						List<string> texts = new List<string>();
						// A TEXT record can hold several length-prefixed strings, so this reads
						// them until the payload is used up. If the payload is empty, the result
						// is an empty array.
						while (reader.BaseStream.Position < reader.BaseStream.Length)
						{
							texts.Add(ReadString(reader).TrimEnd('\0'));
						}
						record[Constants.ValueKey] = texts.ToArray();
						record.SetDataText(DumpDnsData(record, new string[] { Constants.ValueKey }));
						break;
					}
					case DnsType.MINFO:
					case DnsType.RP:
						record[Constants.FirstPartKey] = Fullname(ReadString(reader));
						record[Constants.SecondPartKey] = Fullname(ReadString(reader));
						record.SetDataText(DumpDnsData(record, new string[] { Constants.FirstPartKey, Constants.SecondPartKey }));
						break;
					case DnsType.HINFO:
					case DnsType.ISDN:
						record[Constants.FirstPartKey] = ReadString(reader).TrimEnd('\0');
						record[Constants.SecondPartKey] = ReadString(reader).TrimEnd('\0');
						record.SetDataText(DumpDnsData(record, new string[] { Constants.FirstPartKey, Constants.SecondPartKey }));
						break;
					case DnsType.NXT:
					{
						// The count comes first, followed by that many 16-bit type codes. Each
						// code is cast through ushort so values above 0x7FFF keep their unsigned
						// meaning.
						short count = reader.ReadInt16();
						record[Constants.TypeCountKey] = count;
						List<DnsType> types = new List<DnsType>();
						for (int i = 0; i < count; i++)
						{
							types.Add((DnsType)(ushort)reader.ReadInt16());
						}
						// Sorting orders the types by their numeric enum value, so the text lists
						// them in a stable order whatever the wire order was.
						types.Sort();
						record[Constants.TypesKey] = types.ToArray();
						record[Constants.NextNameKey] = Fullname(ReadString(reader));
						record.SetDataText(DumpDnsData(record, new string[] { Constants.TypeCountKey, Constants.TypesKey, Constants.NextNameKey }));
						break;
					}
					case DnsType.KEY:
					case DnsType.DNSKEY:
					{
						short flags = reader.ReadInt16();
						// The low three bits of the flags become the ExtraData set. For example,
						// flags 0x4105 give ExtraData 5 (ZoneControl and UniqueNameUpdate), key
						// type 0x4000 and name type 0x100.
						ExtraData extraData = (ExtraData)(flags & 7);
						record[Constants.KeyTypeKey] = flags & 0xC000;
						record[Constants.NameTypeKey] = flags & 0x300;
						record[Constants.ExtraDataKey] = extraData;
						record[Constants.ProtocolKey] = reader.ReadByte();
						record[Constants.AlgorithmKey] = reader.ReadByte();
						record[Constants.PublicKeyKey] = Convert.ToBase64String(readToEnd(reader));
						record.SetDataText(DumpDnsData(record, new string[] { Constants.KeyTypeKey, Constants.NameTypeKey, Constants.ExtraDataKey, Constants.ProtocolKey, Constants.AlgorithmKey, Constants.PublicKeyKey }));
						break;
					}
					case DnsType.DS:
						record[Constants.KeyTagKey] = reader.ReadInt16();
						record[Constants.AlgorithmKey] = reader.ReadByte();
						record[Constants.DigestTypeKey] = reader.ReadByte();
						record[Constants.DigestKey] = ToHexString(readToEnd(reader));
						record.SetDataText(DumpDnsData(record, new string[] { Constants.KeyTagKey, Constants.AlgorithmKey, Constants.DigestTypeKey, Constants.DigestKey }));
						break;
					case DnsType.SIG:
					case DnsType.RRSIG:
						// The covered type is cast through ushort the same way as the NXT type
						// list, so high type codes are not read as negative.
						record[Constants.TypeCoveredKey] = (DnsType)(ushort)reader.ReadInt16();
						record[Constants.AlgorithmKey] = reader.ReadByte();
						record[Constants.LabelsKey] = reader.ReadByte();
						record[Constants.OriginalTtlKey] = reader.ReadInt32();
						record[Constants.SignatureExpirationKey] = reader.ReadInt32();
						record[Constants.SignatureInceptionKey] = reader.ReadInt32();
						record[Constants.KeyTagKey] = reader.ReadInt16();
						record[Constants.SignerNameKey] = Fullname(ReadString(reader));
						record[Constants.SignatureKey] = Convert.ToBase64String(readToEnd(reader));
						record.SetDataText(DumpDnsData(record, new string[] { Constants.TypeCoveredKey, Constants.AlgorithmKey, Constants.LabelsKey, Constants.OriginalTtlKey, Constants.SignatureExpirationKey, Constants.SignatureInceptionKey, Constants.KeyTagKey, Constants.SignerNameKey, Constants.SignatureKey }));
						break;
					case DnsType.SOA:
						record[Constants.SerialNumberKey] = reader.ReadInt32();
						record[Constants.RefreshKey] = reader.ReadInt32();
						record[Constants.RetryKey] = reader.ReadInt32();
						record[Constants.ExpireKey] = reader.ReadInt32();
						record[Constants.MinimumTtlKey] = reader.ReadInt32();
						// Unlike the other name fields, these two names are stored as read:
						// neither NULs are trimmed nor a separator appended.
						record[Constants.PrimaryServerKey] = ReadString(reader);
						record[Constants.ResponsiblePartyKey] = ReadString(reader);
						record.SetDataText(DumpDnsData(record, new string[] { Constants.SerialNumberKey, Constants.RefreshKey, Constants.RetryKey, Constants.ExpireKey, Constants.MinimumTtlKey, Constants.PrimaryServerKey, Constants.ResponsiblePartyKey }));
						break;
					case DnsType.SRV:
						record[Constants.PriorityKey] = reader.ReadInt16();
						record[Constants.WeightKey] = reader.ReadInt16();
						record[Constants.PortKey] = reader.ReadInt16();
						record[Constants.TargetKey] = Fullname(ReadString(reader));
						record.SetDataText(DumpDnsData(record, new string[] { Constants.PriorityKey, Constants.WeightKey, Constants.PortKey, Constants.TargetKey }));
						break;
					case DnsType.WINS:
					{
						record[Constants.MappingFlagKey] = reader.ReadUInt32();
						record[Constants.LookupTimeoutKey] = reader.ReadInt32();
						record[Constants.CacheTimeoutKey] = reader.ReadInt32();
						// The server count read from the data sets both the array size and how
						// many 4-byte addresses follow.
						int serverCount = reader.ReadInt32();
						record[Constants.WinsServerCountKey] = serverCount;
						IPAddress[] servers = new IPAddress[serverCount];
						for (int i = 0; i < serverCount; i++)
						{
							servers[i] = new IPAddress(reader.ReadBytes(4));
						}
						record[Constants.WinsServersKey] = servers;
						record.SetDataText(DumpDnsData(record, new string[] { Constants.MappingFlagKey, Constants.LookupTimeoutKey, Constants.CacheTimeoutKey, Constants.WinsServerCountKey, Constants.WinsServersKey }));
						break;
					}
					case DnsType.WINSR:
					{
						uint flags = reader.ReadUInt32();
						// The masked bits are stored as uint values, not booleans. For example,
						// flags 0x80010000 give a local flag of 0x10000 and a scope flag of
						// 0x80000000.
						record[Constants.LocalFlagKey] = flags & 0x10000u;
						record[Constants.ScopeFlagKey] = flags & 0x80000000u;
						record[Constants.LookupTimeoutKey] = reader.ReadInt32();
						record[Constants.CacheTimeoutKey] = reader.ReadInt32();
						record[Constants.ResultDomainKey] = ReadString(reader);
						record.SetDataText(DumpDnsData(record, new string[] { Constants.LocalFlagKey, Constants.ScopeFlagKey, Constants.LookupTimeoutKey, Constants.CacheTimeoutKey, Constants.ResultDomainKey }));
						break;
					}
					case DnsType.WKS:
						record[Constants.WksAddressKey] = new IPAddress(reader.ReadBytes(4));
						record[Constants.ProtocolKey] = reader.ReadByte();
						record[Constants.ServicesKey] = ReadString(reader).TrimEnd('\0');
						record.SetDataText(DumpDnsData(record, new string[] { Constants.WksAddressKey, Constants.ProtocolKey, Constants.ServicesKey }));
						break;
					case DnsType.DHCID:
						record[Constants.DhcIdKey] = Convert.ToBase64String(readToEnd(reader));
						record.SetDataText(DumpDnsData(record, new string[] { Constants.DhcIdKey }));
						break;
					default:
						// Any type without its own layout keeps its payload as dash-separated hex,
						// so unknown records still appear in the text.
						record[Constants.RawDataKey] = ToHexString(readToEnd(reader));
						record.SetDataText(DumpDnsData(record, new string[] { Constants.RawDataKey }));
						break;
				}

				// These shared keys must be set before record.ToString below, because ToString
				// reads the name, type and TTL through the indexer, and a missing key would throw.
				record[Constants.NameKey] = name;
				record[Constants.TtlKey] = ttl;
				record[Constants.TypeKey] = type;
				record[Constants.ZoneKey] = zone;
				// An empty or null name means the record belongs to the zone apex, so the full
				// name is just the zone. Otherwise it is name, node separator, zone.
				record[Constants.FullNameKey] = string.IsNullOrEmpty(name) ? zone : name + Constants.NodeSeparator + zone;
				record[Constants.FullTextKey] = zone;
				object fullText = record[Constants.FullTextKey];
				// The full text ends with the record separator so that the server-based GetRecords
				// can put the server in front and the parts stay separated.
				record[Constants.FullTextKey] = (fullText == null ? null : fullText.ToString()) + Constants.RecordSeparator;

				// SOA, WINS and WINSR records get only the type separator and type name as their
				// text. All other types use the full name, type, data and TTL line from ToString.
				if (type == DnsType.SOA || type == DnsType.WINS || type == DnsType.WINSR)
					record[Constants.TextKey] = Constants.TypeSeparator + record[Constants.TypeKey].ToString();
				else
					record[Constants.TextKey] = record.ToString();
			}
			return record;
		}

		/// <summary>
		/// Hexadecimal text for unknown data.
		/// </summary>
		/// <param name="array"></param>
		/// <returns></returns>
		private static string ToHexString(byte[] array)
		{
			// Null and empty input both give an empty string. Otherwise the result is
			// dash-separated hex, for example { 0x0A, 0xFF } becomes "0A-FF".
			string str = string.Empty;
			if (array != null)
			{
				if (array.Length != 0)
				{
					str = BitConverter.ToString(array);
				}
			}
			return str;
		}
		/// <summary>
		/// Joins the values stored under the given keys into one text.
		/// </summary>
		/// <param name="Data"></param>
		/// <param name="names"></param>
		/// <returns></returns>
		private static string DumpDnsData(DnsRecord Data ,string[] names) {
			// Keys that are not present are skipped. Array values are expanded so that each
			// element is formatted on its own with the item separator format.
			StringBuilder sb = new StringBuilder();
			if (names != null) {
				foreach (string name in names)
				{
					if (Data.data.ContainsKey(name))
					{
						if (Data[name] is Array)
						{
							foreach (object element in Data[name] as Array)
							{
								sb.Append(string.Format(Constants.ItemSeparator, element));
							}
						}
						else
						{
							sb.Append(string.Format(Constants.ItemSeparator, Data[name]));
						}
					}
				}
			}
			// Trimming removes leading and trailing whitespace that the item separator format adds
			// around the first or last item.
			return sb.ToString().Trim();
		}
		/// <summary>
		/// Trims trailing null characters and makes the name end with the node separator.
		/// </summary>
		/// <param name="Name"></param>
		/// <returns></returns>
		private static string Fullname(string Name)
		{
            // Native names can carry NUL padding, which is trimmed first. An empty result is
            // returned as is, with no separator added.
            Name = Name.TrimEnd('\0');
			if (!string.IsNullOrEmpty(Name))
			{
				// The separator is only appended when the name does not already end with it, so a
				// name is never given two.
				if (!Name.EndsWith(Constants.NodeSeparator))
				{
					Name += Constants.NodeSeparator;
				}
			}
			return Name;
		}
		/// <summary>
		/// Read the structure to the end.
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		private static byte[] readToEnd(BinaryReader reader)
		{
			// Reads every byte from the current position to the end of the payload. If the reader
			// is already at the end, the result is an empty array.
			return reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
		}
		/// <summary>
		/// Non-Standard Name Converter from Pointer to structure.
		/// </summary>
		/// <param name="ptr"></param>
		/// <returns></returns>
		private static string PtrToStringConvert(IntPtr ptr)
		{
			// The first byte at the pointer is the string length and the characters follow it. A
			// length of zero gives an empty string.
			byte b = Marshal.ReadByte(ptr);
			string result;
			if (b <= 0)
			{
				result = string.Empty;
			}
			else
			{
				// Reads exactly b ANSI characters starting one byte past the length prefix, so no
				// terminator is needed.
				result = Marshal.PtrToStringAnsi(new IntPtr((long)ptr + 1L), (int)b);
			}
			return result;
		}
		/// <summary>
		/// Name readers.
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		private static string ReadString(BinaryReader reader)
		{
			// Names in the record data are decoded as UTF-8 unless a caller passes another
			// encoding.
			return ReadString(reader, Encoding.UTF8);
		}
		/// <summary>
		/// Overloading for name converter.
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="encoding"></param>
		/// <returns></returns>
		private static string ReadString(BinaryReader reader, Encoding encoding)
		{
			// A null encoding falls back to the system default encoding.
			if (encoding == null)
			{
				encoding = Encoding.Default;
			}
			int num;
			// At the end of the stream the length is taken as zero, so reading past the last
			// string gives an empty string instead of throwing.
			if (reader.BaseStream.Position != reader.BaseStream.Length)
			{
				num = reader.ReadByte();
			}
			else
			{
				num = 0;
			}
			int num2 = num;
			string result;
			if (num2 <= 0)
			{
				result = string.Empty;
			}
			else
			{
				// The length byte gives how many bytes make up the string, from 1 to 255. Those
				// bytes are consumed so the reader lands on the next field.
				result = encoding.GetString(reader.ReadBytes(num2), 0, num2);
			}
			return result;
		}
		/// <summary>
		/// Text of the record: name, type, data and time to live.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Name and type are null-checked here, but the indexer itself still throws if the key
			// was never set. GetRecord sets both before calling this method.
			object obj = this[Constants.NameKey];
			string output1 = null;
			if (obj != null)
				output1 = obj.ToString();

			object x = this[Constants.TypeKey];
			string output2 = null;
			if(x != null)
				output2 = x.ToString();

			// The data text and TTL are formatted with the record separator format. Trailing
			// spaces are trimmed so that an empty data text leaves no padding.
			return output1 + Constants.TypeSeparator + output2 + string.Format(Constants.RecordSeparatorFormat, this.DataText, this[Constants.TtlKey]).TrimEnd(' ');
		}
		/// <summary>
		/// Generic accessor to structures returned by NativeAPI call.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="ptr"></param>
		/// <returns></returns>
		private static T dnsRecord<T>(IntPtr ptr) where T : class {
			// Marshal.PtrToStructure copies the native bytes into a new managed instance of T,
			// following T's sequential layout.
			return Marshal.PtrToStructure(ptr, typeof(T)) as T;
		}

		/// <summary>
		/// Sequential layout makes these fields line up with a node header in native memory. Size
		/// is measured by the marshaller, so it includes alignment padding.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private sealed class NodeHeader
		{
			private ushort length;
			private ushort recordCount;
			private int flags;
			private int childCount;
			private byte nameLength;

			public static readonly int Size = Marshal.SizeOf(typeof(NodeHeader));

			public ushort Length {
				get { return length; }
				private set { length = value; }
			}

			public ushort RecordCount {
				get { return recordCount; }
				private set { recordCount = value; }
			}

			public int Flags {
				get { return flags; }
				private set { flags = value; }
			}

			public int ChildCount {
				get { return childCount; }
				private set { childCount = value; }
			}

			public byte NameLength {
				get { return nameLength; }
				private set { nameLength = value; }
			}
		}

		/// <summary>
		/// Sequential layout matching the header that comes before each record's data in native
		/// memory. ReadRecord uses Size to find where that data starts.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private sealed class RecordHeader
		{
			private ushort dataLength;
			private DnsType recordType;
			private int flags;
			private int serial;
			private int ttlSeconds;
			private int timeStamp;
			private int reserved;

			public static readonly int Size = Marshal.SizeOf(typeof(RecordHeader));

			public ushort DataLength {
				get { return dataLength; }
				private set { dataLength = value; }
			}

			public DnsType RecordType {
				get { return recordType; }
				private set { recordType = value; }
			}

			public int Flags {
				get { return flags; }
				private set { flags = value; }
			}

			public int Serial {
				get { return serial; }
				private set { serial = value; }
			}

			public int TtlSeconds {
				get { return ttlSeconds; }
				private set { ttlSeconds = value; }
			}

			public int TimeStamp {
				get { return timeStamp; }
				private set { timeStamp = value; }
			}

			public int Reserved {
				get { return reserved; }
				private set { reserved = value; }
			}
		}

		/// <summary>
		/// Filled from the low three bits of a KEY or DNSKEY flags field. Several values can be
		/// combined, as the Flags attribute allows.
		/// </summary>
		[Flags]
		private enum ExtraData {
			None = 0,
			ZoneControl = 1,
			StrongUpdate = 2,
			UniqueNameUpdate = 4
		}
	}
}

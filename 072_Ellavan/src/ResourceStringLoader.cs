/*
 * Returns strings by integer id from an embedded resource. A concurrent cache serves repeat
 * lookups, and a miss falls back to LoadString. LoadString holds a lock on the cache while it
 * opens the resource stream, derives a key, seeks to the entry for the id and reads its header and
 * payload. Outside the lock it reverses a byte transform, may apply the public key token, may
 * decompress, and decodes the bytes as single-byte or UTF-16 text. Results are interned and cached
 * unless the entry is flagged otherwise. When the cache reaches a fixed size the reader is
 * dropped, and the next miss rebuilds it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class ResourceStringLoader
{
	/// <summary>
	/// Creates the cache, adjusts the seed and sets the Initialized flag; LoadString reads both the
	/// seed and the flag later.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static ResourceStringLoader()
	{
		int num = -1211648995;
		int num2 = 392796895 - num;
		ResourceStringLoader.cache = new ConcurrentDictionary<int, string>();
		ResourceStringLoader.seed += -~-~-~~-~(-1828479016 + num + num2);
		ResourceStringLoader.options |= ResourceOptions.Initialized;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string GetString(int x)
	{
		string result;
		// The lock-free fast path; a hit never touches the stream.
		if (ResourceStringLoader.cache.TryGetValue(x, out result))
		{
			return result;
		}
		return ResourceStringLoader.LoadString(x, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string LoadString(int x, bool y)
	{
		int num = -1968143265;
		int num2 = -1536644849 - num;
		string result = null;
		// The first pass skips the cache check. After a redirect, the next pass checks the cache
		// for the new id.
		bool lookUp = false;
		int length;
		int flags;
		int currentMode;
		int plainMode;
		int check;
		byte[] keyBytes;
		byte[] data;
		byte[] token;
		for (;;)
		{
			if (lookUp && ResourceStringLoader.cache.TryGetValue(x, out result))
			{
				return result;
			}
			lookUp = true;
			// The lock guards the shared reader and its stream position. Decoding then works on
			// local copies outside the lock.
			lock (ResourceStringLoader.cache)
			{
				int key;
				// The reader is null on first use and again after the release below, so setup and
				// key derivation run again then.
				if (ResourceStringLoader.reader == null)
				{
					Assembly assembly = Assembly.GetExecutingAssembly();
					ResourceStringLoader.mode |= -1896861229 + num ^ num2;
					StringBuilder stringBuilder = new StringBuilder();
					int num18 = (num ^ -1929412859) + num2;
					stringBuilder.Append((char)num18).Append((char)(num18 >> 16));
					num18 = -1358118824 + num - num2;
					stringBuilder.Append((char)num18).Append((char)(num18 >> 16));
					num18 = num ^ -1291157275 ^ num2;
					stringBuilder.Append((char)(num18 >> 16)).Append((char)num18);
					num18 = -999372528 - num - num2;
					stringBuilder.Append((char)num18).Append((char)(num18 >> 16));
					num18 = num ^ -1291288338 ^ num2;
					stringBuilder.Append((char)(num18 >> 16)).Append((char)num18);
					num18 = -1536636655 - num - num2;
					stringBuilder.Append((char)num18);
					Stream manifestResourceStream = assembly.GetManifestResourceStream(stringBuilder.ToString());
					ResourceStringLoader.reader = new ResourceStringLoader.EmbeddedResourceReader(manifestResourceStream);
					// A nonzero first header value means one key shared by every entry. Zero means
					// keys are stored per entry, with a length held here; -1 means each entry
					// stores its own length.
					short num19 = (short)(ResourceStringLoader.reader.ReadInt16() ^ (short)(-~-~-~~-~((num ^ 1828155498) + num2)));
					if (num19 != 0)
					{
						ResourceStringLoader.sharedKey = ResourceStringLoader.reader.ReadBytes((int)num19);
					}
					else
					{
						ResourceStringLoader.keyLength = (short)(ResourceStringLoader.reader.ReadInt16() ^ (short)(-~-~-~~-~-~(-1895323972 + num ^ num2)));
					}
					AssemblyName assemblyName = ResourceStringLoader.GetAssemblyName(assembly);
					ResourceStringLoader.publicKeyToken = ResourceStringLoader.GetPublicKeyToken(assemblyName);
					int num20 = ResourceStringLoader.seed;
					num20 ^= (-1946065067 ^ num) + num2;
					// The seed is consumed here and cleared.
					ResourceStringLoader.seed = 0;
					num20 ^= (int)(uint)AssemblyFingerprint.GetAssemblyToken();
					num20 ^= num + -1571267316 - num2;
					num20 ^= (1972191795 ^ num) + num2;
					int hash = 741921003 - num ^ num2 ^ num20;
					int offset = num + -1895325498 - num2;
					ISequenceCursor<int> cursor = ((ISequence<int>)new SequenceIterators.HashingIterator(1828151057 ^ num | num2) { Key = hash }).GetEnumerator();
					try
					{
						while (cursor.MoveNext())
						{
							int current = cursor.GetCurrent();
							hash ^= current - offset;
							offset -= hash + 3 >> 8;
						}
					}
					finally
					{
						// The finally block releases the cursor even when the hashing loop throws.
						if (cursor != null)
						{
							cursor.Release();
						}
					}
					num20 ^= -~~-(-~-~~-~(1669333368 - num + num2));
					num20 += hash * (num + -1895322690 ^ num2) % ((num ^ -1846544702) - num2);
					// Kept so later misses can reuse the key without deriving it again, and so
					// per-entry key bytes can be unmasked with it.
					ResourceStringLoader.streamKey = num20;
					ResourceStringLoader.mode = ResourceStringLoader.mode & (-1559715715 ^ num) - num2 ^ (-1536638317 - num ^ num2);
					if ((ResourceStringLoader.options & ResourceOptions.Initialized) == 0)
					{
						ResourceStringLoader.mode = -1536600887 - num - num2;
					}
					key = num20;
				}
				else
				{
					key = ResourceStringLoader.streamKey;
				}
				if (ResourceStringLoader.mode == num + 1536688811 + num2)
				{
					char[] array = new char[3];
					array[0] = (char)((num ^ -1828150953) - num2);
					array[1] = '0';
					array[2] = (char)(-1536644793 - num ^ num2);
					result = new string(array);
					return result;
				}
				// The entry offset depends on both the id and the derived key, so a wrong key
				// seeks to the wrong place.
				int position = x ^ (-1233986756 ^ num) - num2 ^ key;
				position ^= -1652307572 + num ^ num2;
				ResourceStringLoader.reader.GetStream().Position = (long)position;
				if (ResourceStringLoader.sharedKey != null)
				{
					keyBytes = ResourceStringLoader.sharedKey;
				}
				else
				{
					short count;
					if (ResourceStringLoader.keyLength == -1)
					{
						count = (short)(ResourceStringLoader.reader.ReadInt16() ^ (num ^ -1828148847) - num2 ^ position);
					}
					else
					{
						count = ResourceStringLoader.keyLength;
					}
					if (count == 0)
					{
						keyBytes = null;
					}
					else
					{
						keyBytes = ResourceStringLoader.reader.ReadBytes((int)count);
						for (int i = 0; i != keyBytes.Length; i++)
						{
							// The bytes of streamKey are used in turn, lowest first: i=0 uses bits
							// 0-7, i=3 bits 24-31, and i=4 bits 0-7 again.
							keyBytes[i] ^= (byte)(ResourceStringLoader.streamKey >> ((i & 3) << 3));
						}
					}
				}
				// The length word also carries flag bits; they are masked off below.
				length = ResourceStringLoader.reader.ReadInt32() ^ position ^ -~~-~-~-~-~(671418445 - num + num2) ^ key;
				// A redirect entry gives a new id in its next four bytes, read in mixed byte
				// order. The loop runs again with that id, so the cache stores the result under
				// the final id.
				if (length == (1828151057 ^ num | num2))
				{
					byte[] redirect = ResourceStringLoader.reader.ReadBytes(4);
					x = -1175734515 - num + num2 ^ key;
					x = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -x;
					continue;
				}
				currentMode = ResourceStringLoader.mode;
				plainMode = -1827657623 ^ num ^ num2;
				flags = length;
				check = currentMode - 12;
				// Keeps only the byte-count bits; the full word stays in flags.
				length &= -2131206226 - num + num2;
				data = ResourceStringLoader.reader.ReadBytes(length);
				token = ResourceStringLoader.publicKeyToken;
			}
			break;
		}
		bool isAnsi = (flags & (-821583791 + num ^ num2)) != 0;
		bool isCompressed = (flags & (num ^ 319332591) - num2) != 0;
		bool noCache = (flags & num + 2073515761 + num2) != 0;
		// Key bytes 0, 1 and 2 are read, so the key must hold at least three bytes.
		byte salt = keyBytes[1];
		int dataLength = data.Length;
		byte previous = (byte)(dataLength + 11 ^ salt + 7);
		uint state = (keyBytes[0] | (uint)keyBytes[2] << 8) + ((uint)previous << 3);
		ushort pad = 0;
		for (int k = 0; k < dataLength; k++)
		{
			// The state advances only on even indexes. The low byte of pad serves index k and the
			// high byte serves k+1.
			if ((1 & k) == 0)
			{
				state = state * (uint)(-1536431188 - num ^ num2) + (uint)((1826553420 ^ num) + num2);
				pad = (ushort)(state >> 16);
			}
			byte padByte = (byte)pad;
			pad >>= 8;
			byte cipher = data[k];
			// Addition binds tighter than XOR, so this is salt ^ cipher ^ (3 + previous) ^
			// padByte. previous holds the prior cipher byte, not the decoded one.
			data[k] = (byte)(salt ^ cipher ^ 3 + previous ^ padByte);
			previous = cipher;
		}
		// This runs when exactly one of these holds: a token exists, or the mode differs from
		// plainMode. It uses the eight token bytes in turn, each rotated left by three bits.
		if ((token != null) != (currentMode != plainMode))
		{
			for (int l = 0; l < length; l++)
			{
				byte b = token[7 & l];
				b = (byte)(b << 3 | b >> 5);
				data[l] ^= b;
			}
		}
		int textLength;
		byte[] text;
		if (!isCompressed)
		{
			text = data;
			textLength = length;
		}
		else
		{
			// A compressed payload starts with its unpacked length in mixed byte order; the packed
			// data follows at offset 4.
			textLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
			text = new byte[textLength];
			ResourceStringLoader.Decompress(data, 4, text);
		}
		// Each byte maps straight to one char, and only when check still matches plainMode.
		if (isAnsi && check == plainMode - 12)
		{
			char[] chars = new char[textLength];
			for (int j = 0; j < textLength; j++)
			{
				chars[j] = (char)text[j];
			}
			result = new string(chars);
		}
		else
		{
			result = Encoding.Unicode.GetString(text, 0, text.Length);
		}
		// If the adjusted check differs from the same sum built from plainMode, the decoded text
		// is replaced by a number formatted with a one-character format string.
		check += (num + -1895325584 ^ num2) + (check & 3) << 5;
		if (check != plainMode - 12 + (1895325742 - num + num2 + (plainMode - 12 & 3) << 5))
		{
			int number = length + x ^ num + -1894389047 - num2 ^ check & (num ^ 1828152322) + num2;
			StringBuilder format = new StringBuilder();
			int num16 = num + -1895325559 ^ num2;
			format.Append((char)(byte)num16);
			result = number.ToString(format.ToString());
		}
		// The non-short-circuit & still needs both conditions: the entry is not flagged no-cache
		// and the caller asked for caching.
		if (!noCache & y)
		{
			result = string.Intern(result);
			ResourceStringLoader.cache[x] = result;
			// Reaching the fixed count drops the reader, shared key and token, but streamKey
			// stays. The next miss rebuilds everything.
			if (ResourceStringLoader.cache.Count == -1536644049 - num - num2)
			{
				lock (ResourceStringLoader.cache)
				{
					ResourceStringLoader.reader.Release();
					ResourceStringLoader.reader = null;
					ResourceStringLoader.sharedKey = null;
					ResourceStringLoader.publicKeyToken = null;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// GetName can throw; the fallback parses FullName instead.
	/// </summary>
	private static AssemblyName GetAssemblyName(Assembly x)
	{
		AssemblyName result;
		try
		{
			result = x.GetName();
		}
		catch
		{
			result = new AssemblyName(x.FullName);
		}
		return result;
	}

	private static byte[] GetPublicKeyToken(AssemblyName x)
	{
		byte[] publicKeyToken = x.GetPublicKeyToken();
		// An empty token becomes null, so an unsigned assembly takes the same branch at the token
		// check as one with no token.
		if (publicKeyToken != null && publicKeyToken.Length == 0)
		{
			publicKeyToken = null;
		}
		return publicKeyToken;
	}

	private static void Decompress(byte[] input, int offset, byte[] output)
	{
		int position = 0;
		int flags = 0;
		// The mask starts at 128, so the first step reaches 256 and reads a flags byte. Each flags
		// byte then controls eight items, lowest bit first.
		int mask = 128;
		int outLength = output.Length;
		while (position < outLength)
		{
			mask <<= 1;
			if (mask == 256)
			{
				mask = 1;
				flags = input[offset++];
			}
			if ((flags & mask) != 0)
			{
				// A set bit means a two-byte back reference. The top six bits of the first byte
				// give count minus 3, and the low ten bits of the two bytes give the distance. For
				// bytes 0x05 0x02: count (5>>2)+3 = 4 and distance 0x502 & 0x3FF = 258.
				int count = (input[offset] >> 2) + 3;
				int distance = (input[offset] << 8 | input[offset + 1]) & 1023;
				offset += 2;
				int source = position - distance;
				// A reference before the start of the output stops decoding, and the remaining
				// output stays zero.
				if (source < 0)
				{
					return;
				}
				while (--count >= 0 && position < outLength)
				{
					// Copying one byte at a time lets a short distance repeat recent bytes across
					// an overlapping run.
					output[position++] = output[source++];
				}
			}
			else
			{
				output[position++] = input[offset++];
			}
		}
	}

	private static byte[] publicKeyToken;

	private static byte[] sharedKey;

	private static int mode;

	private static int seed;

	private static ConcurrentDictionary<int, string> cache;

	private static int streamKey;

	private static ResourceStringLoader.ResourceOptions options;

	private static short keyLength;

	private static ResourceStringLoader.EmbeddedResourceReader reader;

	/// <summary>
	/// Reads little-endian integers and byte blocks from the resource stream.
	/// </summary>
	private sealed class EmbeddedResourceReader
	{
		public EmbeddedResourceReader(Stream x)
		{
			this.stream = x;
			this.buffer = new byte[4];
		}

		public Stream GetStream()
		{
			return this.stream;
		}

		public short ReadInt16()
		{
			this.FillBuffer(2);
			return (short)((int)this.buffer[0] | (int)this.buffer[1] << 8);
		}

		public int ReadInt32()
		{
			this.FillBuffer(4);
			return (int)(this.buffer[0] | this.buffer[1] << 8 | this.buffer[2] << 16 | this.buffer[3] << 24);
		}

		private static void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		/// <summary>
		/// Loops until x bytes arrive and throws EndOfStreamException if the stream ends first.
		/// </summary>
		private void FillBuffer(int x)
		{
			int num = 0;
			int num2 = 0;
			if (x == 1)
			{
				num2 = this.stream.ReadByte();
				if (num2 == -1)
				{
					ResourceStringLoader.EmbeddedResourceReader.ThrowEndOfStream();
				}
				this.buffer[0] = (byte)num2;
				return;
			}
			do
			{
				num2 = this.stream.Read(this.buffer, num, x - num);
				if (num2 == 0)
				{
					ResourceStringLoader.EmbeddedResourceReader.ThrowEndOfStream();
				}
				num += num2;
			}
			while (num < x);
		}

		public void Release()
		{
			Stream stream = this.stream;
			// The field is cleared before Close, so the reader keeps no reference to a closed
			// stream.
			this.stream = null;
			if (stream != null)
			{
				stream.Close();
			}
			this.buffer = null;
		}

		/// <summary>
		/// Unlike FillBuffer, a short read here returns a shorter array instead of throwing; only a
		/// negative count throws.
		/// </summary>
		public byte[] ReadBytes(int x)
		{
			if (x < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] array = new byte[x];
			int num = 0;
			do
			{
				int num2 = this.stream.Read(array, num, x);
				if (num2 == 0)
				{
					break;
				}
				num += num2;
				x -= num2;
			}
			while (x > 0);
			if (num != array.Length)
			{
				byte[] array2 = new byte[num];
				Buffer.BlockCopy(array, 0, array2, 0, num);
				array = array2;
			}
			return array;
		}

		private Stream stream;

		private byte[] buffer;
	}
}

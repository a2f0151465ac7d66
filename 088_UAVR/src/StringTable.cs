/*
 * Maps integer ids to strings stored enciphered in a manifest resource of this assembly, caching
 * results in a ConcurrentDictionary read without a lock. On a miss, the private GetString takes
 * the dictionary's monitor, opens the resource and derives a key on first use, turns the id into a
 * stream position and reads either a redirect to another id or an entry's prefix, header and
 * payload. Outside the lock it deciphers the payload, may XOR it with the public key token and
 * decompress it, decodes the text, then interns and caches it. At 161 cached strings the stream
 * and seeds are released.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

internal static class StringTable
{
    private static byte[] _fnseed;
    private static byte[] _asnseed;
    private static int _hmod;
    private static int _hash;
    private static ConcurrentDictionary<int, string> _strings;
    private static int _hseed;
    private static ResourceStreamReader _hdat;
    private static short _efmt;
    private static ArgState _argState;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringTable()
    {
        _strings = new ConcurrentDictionary<int, string>();
        _hseed += 672002410;
        _argState |= ArgState.Provided;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int p_id)
    {
        string result;
        // Cached ids return without the monitor; misses decode with s_add true so the result can
        // be cached.
        if (!_strings.TryGetValue(p_id, out result))
            return GetString(p_id, true);

        return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string GetString(int p_id, bool s_add)
    {
        int salt = 22245543;
        int mask = 356766513 ^ salt;
        string text = null;
        int key = 0;
        int header = 0;
        int expected = 0;
        int marker = 0;
        int mode = 0;
        int length = 0;
        byte[] prefix = null;
        byte[] data = null;
        byte[] token = null;

        while (true)
        {
            ConcurrentDictionary<int, string> locked = _strings;
            bool lockTaken = false;
            bool redirected = false;
            try
            {
                // The monitor on the dictionary serialises all use of the shared stream and its
                // position, which each lookup moves.
                Monitor.Enter(locked, ref lockTaken);

                // Entered on the first miss and again after the stream was released; otherwise the
                // key kept in _hash is reused.
                if (_hdat == null)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    _hmod |= 1610370;
                    StringBuilder name = new StringBuilder();
                    int part = 896201790 - salt ^ mask;
                    name.Append((char)part).Append((char)(part >> 16));
                    part = 851596017 + salt - mask;
                    name.Append((char)part).Append((char)(part >> 16));
                    part = 896267320 - salt ^ mask;
                    name.Append((char)(part >> 16)).Append((char)part);
                    part = 851858163 + salt - mask;
                    name.Append((char)part).Append((char)(part >> 16));
                    part = (salt ^ 178392265) + mask;
                    name.Append((char)(part >> 16)).Append((char)part);
                    part = salt + 851841771 ^ mask;
                    name.Append((char)part).Append((char)(part >> 16));
                    part = (356758328 ^ salt) - mask;
                    name.Append((char)part);
                    _hdat = new ResourceStreamReader(assembly.GetManifestResourceStream(name.ToString()));
                    // A nonzero masked length means one shared prefix for every entry; zero means
                    // a format word follows, where -1 makes each entry carry its own prefix count
                    // and any other value is the fixed count.
                    short prefixLength = (short)(_hdat.ReadInt16() ^ 24240);
                    if (prefixLength != 0)
                    {
                        _asnseed = _hdat.ReadBytes(prefixLength);
                    }
                    else
                    {
                        _efmt = (short)(_hdat.ReadInt16() ^ -20383);
                    }

                    _fnseed = GetPublicKeyToken(GetName(assembly));
                    // _hseed is consumed and cleared; the low 32 bits of CallerVerifier.ReadKey
                    // enter the key, so a failed caller check there changes every stream position
                    // derived from it.
                    key = _hseed;
                    _hseed = 0;
                    key ^= 543819706;
                    long sessionKey = CallerVerifier.ReadKey();
                    key ^= (int)(uint)sessionKey;
                    key ^= 324058299;
                    key ^= 418769692;
                    int step = 117;
                    int hash = -1204787140 ^ key;
                    SequenceGenerators.FilteredIntEnumerator generator = new SequenceGenerators.FilteredIntEnumerator(-2);
                    generator.StartValue = hash;
                    IValueEnumerator<int> enumerator = ((IValueEnumerable<int>)generator).GetEnumerator();
                    try
                    {
                        // Folds each value the enumerator yields into hash and shifts step by the
                        // hash's upper bits, so the key depends on the whole sequence.
                        while (enumerator.MoveNext())
                        {
                            int item = enumerator.Current();
                            hash ^= item - step;
                            step -= hash + 3 >> 8;
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            enumerator.Dispose();
                        }
                    }

                    int scaled = hash * 5293 % 27741677;
                    key ^= -2132253785;
                    key = scaled + key;
                    _hash = key;
                    _hmod = (_hmod & 268435314) ^ 6788;
                    if ((_argState & ArgState.Provided) == 0)
                    {
                        _hmod = 43962;
                    }
                }
                else
                {
                    key = _hash;
                }

                if (_hmod == 43962)
                {
                    return new string(new[] { (char)(358880405 - salt - mask), '0', (char)(salt + -358880229 + mask) });
                }

                // The masked id is the absolute offset of its entry, so a wrong key seeks to an
                // unrelated offset.
                int position = p_id ^ -1902855718 ^ key;
                position ^= 831285595;
                _hdat.GetStream().Position = position;
                if (_asnseed != null)
                {
                    prefix = _asnseed;
                }
                else
                {
                    short count = _efmt == -1 ? (short)(_hdat.ReadInt16() ^ -29908 ^ position) : _efmt;
                    if (count == 0)
                    {
                        prefix = null;
                    }
                    else
                    {
                        prefix = _hdat.ReadBytes(count);
                        for (int i = 0; i != prefix.Length; i++)
                        {
                            // Unmasks with _hash's bytes in little-endian order: i = 5 gives 3 & 5
                            // = 1, a shift of 8, the second-lowest byte.
                            prefix[i] ^= (byte)(_hash >> ((3 & i) << 3));
                        }
                    }
                }

                // -2 marks a redirect; otherwise bits 31, 30 and 29 flag compression, one-byte
                // characters and no caching, and the low 28 bits give the payload size.
                length = _hdat.ReadInt32() ^ position ^ 342168905 ^ key;
                if (length == -2)
                {
                    byte[] target = _hdat.ReadBytes(4);
                    int redirect = 342168905 ^ key;
                    // Target id bytes run target[1] highest, then target[3], target[0], target[2];
                    // the result is later cached under this id, not the caller's.
                    p_id = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -redirect;
                    redirected = true;
                }
                else
                {
                    expected = 1607814;
                    mode = _hmod;
                    header = length;
                    marker = mode - 12;
                    length &= 268435455;
                    data = _hdat.ReadBytes(length);
                    token = _fnseed;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(locked);
                }
            }

            if (!redirected)
            {
                break;
            }

            if (_strings.TryGetValue(p_id, out text))
            {
                return text;
            }
        }

        bool narrow = (header & 1073741824) != 0;
        bool compressed = (header & int.MinValue) != 0;
        bool transient = (header & 536870912) != 0;
        // Decoding uses local arrays outside the lock and needs a prefix of at least three bytes;
        // a shared _asnseed prefix is only read.
        byte seedByte = prefix[1];
        int total = data.Length;
        byte previous = (byte)(11 + total ^ 7 + seedByte);
        uint state = (prefix[0] | (uint)prefix[2] << 8) + ((uint)previous << 3);
        ushort bits = 0;
        for (int i = 0; i < total; i++)
        {
            // One linear congruential step per two bytes; its high 16 bits give the even byte's
            // key, then the odd byte's.
            if ((i & 1) == 0)
            {
                state = state * 214013u + 2531011u;
                bits = (ushort)(state >> 16);
            }
            byte low = (byte)bits;
            bits >>= 8;
            byte encrypted = data[i];
            // XORs the cipher byte with seedByte, 3 plus the previous cipher byte, and the
            // keystream byte, chaining each byte to the one before.
            data[i] = (byte)(encrypted ^ seedByte ^ 3 + previous ^ low);
            previous = encrypted;
        }

        // When _hmod equals 1607814 the right side is false, so this pass runs exactly when the
        // assembly has a public key token.
        if ((token != null) != (expected != mode))
        {
            for (int i = 0; i < length; i++)
            {
                byte rotated = token[7 & i];
                // Each of the eight token bytes is rotated left three bits: 0x81 becomes 0x0C.
                rotated = (byte)(rotated << 3 | rotated >> 5);
                data[i] = (byte)(data[i] ^ rotated);
            }
        }

        byte[] output;
        int outputLength;
        if (!compressed)
        {
            output = data;
            outputLength = length;
        }
        else
        {
            // The first four payload bytes give the decompressed size, data[1] highest, then
            // data[0], data[3], data[2]; compressed data follows them.
            outputLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
            output = new byte[outputLength];
            Decompress(data, 4, output);
        }

        if (narrow && marker == expected - 12)
        {
            char[] chars = new char[outputLength];
            for (int i = 0; i < outputLength; i++)
            {
                chars[i] = (char)output[i];
            }
            text = new string(chars);
        }
        else
        {
            text = Encoding.Unicode.GetString(output, 0, output.Length);
        }

        // Applies one transform to marker and to expected − 12; when they differ, the text is
        // replaced by a number built from id and length.
        marker += 127 + (marker & 3) << 5;
        if (marker != expected - 12 + (127 + (expected - 12 & 3) << 5))
        {
            int number = p_id + length ^ 936568 ^ marker & 1293;
            StringBuilder format = new StringBuilder();
            format.Append((char)(byte)(-314389143 - salt + mask));
            text = number.ToString(format.ToString());
        }

        if (!transient & s_add)
        {
            text = string.Intern(text);
            _strings[p_id] = text;

            // At exactly 161 entries the stream is closed and seeds dropped under the same
            // monitor; a later miss reopens the resource and derives the key again.
            if (_strings.Count == 161)
            {
                bool freed = false;
                ConcurrentDictionary<int, string> strings = _strings;
                try
                {
                    Monitor.Enter(strings, ref freed);
                    _hdat.CloseStream();
                    _hdat = null;
                    _asnseed = null;
                    _fnseed = null;
                }
                finally
                {
                    if (freed)
                    {
                        Monitor.Exit(strings);
                    }
                }
            }
        }

        return text;
    }

    private static AssemblyName GetName(Assembly asm)
    {
        try
        {
            return asm.GetName();
        }
        catch
        {
            return new AssemblyName(asm.FullName);
        }
    }

    private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
    {
        byte[] keyToken = assemblyName.GetPublicKeyToken();
        if (keyToken != null)
        {
            if (keyToken.Length == 0) { keyToken = null; }
        }
        return keyToken;
    }

    /// <summary>
    /// LZ-style: a flag byte precedes every eight items, its bits lowest first choosing a literal
    /// (0) or a two-byte back-reference (1); a reference before the start ends output early.
    /// </summary>
    private static void Decompress(byte[] source, int pos, byte[] dest)
    {
        int width = 0, b = 128;

        int i = 0, n = dest.Length;
        while (i < n)
        {
            if ((b = b << 1) == 256)
            {
                b = 1;
                width = source[pos++];
            }

            if ((width & b) != 0)
            {
                // Length is the top six bits plus 3 (3 to 66), distance the low two bits with the
                // second byte (0 to 1023): 0x09 0x02 gives length 5, distance 258.
                int fic = (source[pos] >> 2) + 3;
                int sf = (source[pos] << 8 | source[pos + 1]) & 1023;
                pos += 2;
                int hc = i - sf;
                if (hc < 0) return;

                while (--fic >= 0 && i < n)
                {
                    dest[i++] = dest[hc++];
                }
            }
            else { dest[i++] = source[pos++]; }
        }
    }

    private sealed class ResourceStreamReader
    {
        private System.IO.Stream _s;
        private byte[] _b;

        public ResourceStreamReader(System.IO.Stream p_s)
        {
            _s = p_s;
            _b = new byte[4];
        }

        public System.IO.Stream GetStream()
        {
            return _s;
        }

        public short ReadInt16()
        {
            EnsureRead(2);
            return (short)(_b[0] | (_b[1] << 8));
        }

        public int ReadInt32()
        {
            EnsureRead(4);
            return _b[0] | (_b[1] << 8) | (_b[2] << 16) | (_b[3] << 24);
        }

        private static void ThrowEOF()
        {
            throw new System.IO.EndOfStreamException();
        }

        private void EnsureRead(int count)
        {
            int r = 0, n = 0;
            if (count == 1)
            {
                n = _s.ReadByte();
                if (n == -1) { ThrowEOF(); }
                _b[0] = (byte)n;
                return;
            }

            do
            {
                n = _s.Read(_b, r, count - r);
                if (n == 0) { ThrowEOF(); }
                r += n;
            }
            while (r < count);
        }

        public void CloseStream()
        {
            System.IO.Stream stm = _s;
            _s = null;
            if (stm != null) { stm.Close(); }
            _b = null;
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0) { throw new System.ArgumentOutOfRangeException(); }
            byte[] buffer = new byte[count];
            int r = 0;

            do
            {
                int n = _s.Read(buffer, r, count);
                if (n == 0) { break; }
                r += n;
                count -= n;
            }
            while (count > 0);

            // A stream that ends early yields a shorter array, not an error.
            if (r != buffer.Length)
            {
                byte[] numArray = new byte[r];
                System.Buffer.BlockCopy(buffer, 0, numArray, 0, r);
                buffer = numArray;
            }
            return buffer;
        }
    }

    private enum ArgState
    { Provided = 16 }
}

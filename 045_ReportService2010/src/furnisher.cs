using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Ellavan.AuditCore.ReportServerTool.ReportService2010;

internal static partial class StringResolver
{
	private static byte[] publicKeyToken;

	private static byte[] sharedKey;

	private static int state;

	private static int callerCheck;

	private static ConcurrentDictionary<int, string> cache;

	private static int streamKey;

	private static ResolutionFlags flags;

	private static short keyLength;

	private static BinaryStreamReader reader;

	[MethodImpl(MethodImplOptions.NoInlining)]
	static StringResolver()
	{
		int check = 1303314982;
		cache = new ConcurrentDictionary<int, string>();
		int depth = 2;
		StackTrace stackTrace = new StackTrace(depth, false);
		depth -= 2;
		StackFrame frame = stackTrace.GetFrame(depth);
		int frameIndex = depth;
		if (frame == null)
		{
			stackTrace = new StackTrace();
			frameIndex = 1;
			frame = stackTrace.GetFrame(frameIndex);
		}
		MethodBase methodBase = frame != null ? frame.GetMethod() : null;
		if (frame != null)
		{
			check ^= 314179584;
		}
		Type declaringType = methodBase != null ? methodBase.DeclaringType : null;
		if (declaringType == typeof(RuntimeMethodHandle))
		{
			check ^= 807 + depth;
			flags = ResolutionFlags.Reflected | flags;
		}
		else if (declaringType == null)
		{
			if (IsTrustedCaller(stackTrace, frameIndex))
			{
				check ^= 24036 - depth;
				flags = ResolutionFlags.Trusted | flags;
			}
			else
			{
				check ^= 37046;
				flags |= ResolutionFlags.Untrusted;
			}
		}
		else
		{
			check ^= 24036 - depth;
			flags |= ResolutionFlags.Trusted;
		}
		callerCheck += check;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string GetString(int id)
	{
		string value;
		if (!cache.TryGetValue(id, out value))
		{
			return Decrypt(id, true);
		}
		return value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string Decrypt(int id, bool cacheResult)
	{
		int seed = -1396829304;
		int offset = 1449193488 + seed;
		const int expectedState = 1607814;
		string value;
		int key = 0;
		int header = 0;
		int length = 0;
		int checkedState = 0;
		byte[] data = null;
		byte[] entryKey = null;
		byte[] token = null;
		bool redirected;
		do
		{
			redirected = false;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(cache, ref lockTaken);
				if (reader == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();
					state |= 1610370;
					StringBuilder resourceName = new StringBuilder();
					int part = 1985613833 + seed ^ offset;
					resourceName.Append((char)part).Append((char)(part >> 16));
					part = (-1336471577 ^ seed) + offset;
					resourceName.Append((char)part).Append((char)(part >> 16));
					part = seed + 1985482773 ^ offset;
					resourceName.Append((char)(part >> 16)).Append((char)part);
					part = -807323865 - seed - offset;
					resourceName.Append((char)part).Append((char)(part >> 16));
					part = (seed ^ -1336799264) + offset;
					resourceName.Append((char)(part >> 16)).Append((char)part);
					part = -1344456936 - seed ^ offset;
					resourceName.Append((char)part);
					Stream stream = executingAssembly.GetManifestResourceStream(resourceName.ToString());
					int depth = 2;
					StackTrace stackTrace = new StackTrace(depth, false);
					state ^= 6470 | depth;
					depth -= 2;
					StackFrame frame = stackTrace.GetFrame(depth);
					int frameIndex = depth;
					if (frame == null)
					{
						stackTrace = new StackTrace();
						frameIndex = 1;
						frame = stackTrace.GetFrame(frameIndex);
					}
					MethodBase methodBase = frame != null ? frame.GetMethod() : null;
					state ^= depth + 128;
					Type declaringType = methodBase != null ? methodBase.DeclaringType : null;
					if (frame == null)
					{
						state ^= 219315;
					}
					bool untrusted = declaringType == typeof(RuntimeMethodHandle);
					state ^= 160;
					if (!untrusted)
					{
						untrusted = declaringType == null;
						if (untrusted)
						{
							if (IsTrustedCaller(stackTrace, frameIndex))
							{
								untrusted = false;
							}
							else
							{
								state ^= 219283;
							}
						}
					}
					if (untrusted)
					{
						state ^= 32;
					}
					state ^= 6502 | (1 + depth);
					reader = new BinaryStreamReader(stream);
					short sharedKeyLength = (short)(reader.ReadInt16() ^ -4192);
					if (sharedKeyLength == 0)
					{
						keyLength = (short)(reader.ReadInt16() ^ -32639);
					}
					else
					{
						sharedKey = reader.ReadBytes(sharedKeyLength);
					}
					AssemblyName assemblyName = GetAssemblyName(executingAssembly);
					publicKeyToken = GetPublicKeyToken(assemblyName);
					key = callerCheck;
					callerCheck = 0;
					key ^= 543819706;
					long fingerprint = LicenseCheck.ComputeFingerprint();
					key ^= (int)(uint)fingerprint;
					key ^= 324058299;
					key ^= 418769692;
					int salt = 117;
					int hash = -1204787140 ^ key;
					Iterators.RangeEnumerator range = new Iterators.RangeEnumerator(-2);
					range.start = hash;
					IValueEnumerator<int> values = ((ValueSequence<int>)range).GetEnumerator();
					try
					{
						while (values.MoveNext())
						{
							int current = values.GetCurrent();
							hash ^= current - salt;
							salt -= (hash + 3) >> 8;
						}
					}
					finally
					{
						if (values != null)
						{
							values.Dispose();
						}
					}
					key ^= -1459535512;
					key += hash * 5293 % 27741677;
					state = (state & 268435314) ^ 6788;
					streamKey = key;
					if ((flags & ResolutionFlags.Trusted) == 0)
					{
						state = 43962;
					}
				}
				else
				{
					key = streamKey;
				}
				if (state == 43962)
				{
					return new string(new[] { (char)(1344465208 + seed + offset), '0', (char)(-1344465032 - seed - offset) });
				}
				int position = id ^ 1254596900 ^ key;
				position ^= 831285595;
				reader.GetStream().Position = position;
				if (sharedKey != null)
				{
					entryKey = sharedKey;
				}
				else
				{
					short entryKeyLength;
					if (keyLength == -1)
					{
						entryKeyLength = (short)(reader.ReadInt16() ^ -13382 ^ position);
					}
					else
					{
						entryKeyLength = keyLength;
					}
					if (entryKeyLength == 0)
					{
						entryKey = null;
					}
					else
					{
						entryKey = reader.ReadBytes(entryKeyLength);
						for (int i = 0; i != entryKey.Length; i++)
						{
							entryKey[i] ^= (byte)(streamKey >> ((i & 3) << 3));
						}
					}
				}
				header = reader.ReadInt32() ^ position ^ -433975303 ^ key;
				if (header == -2)
				{
					byte[] target = reader.ReadBytes(4);
					int redirectMask = -433975303 ^ key;
					id = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -redirectMask;
					redirected = true;
				}
				else
				{
					checkedState = state;
					length = header & 0x0FFFFFFF;
					data = reader.ReadBytes(length);
					token = publicKeyToken;
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(cache);
				}
			}
			if (redirected && cache.TryGetValue(id, out value))
			{
				return value;
			}
		}
		while (redirected);

		int adjustedState = checkedState - 12;
		bool ascii = (header & 0x40000000) != 0;
		bool compressed = (header & int.MinValue) != 0;
		bool transient = (header & 0x20000000) != 0;
		byte keySeed = entryKey[1];
		int count = data.Length;
		byte previous = (byte)((count + 11) ^ (keySeed + 7));
		uint generator = (entryKey[0] | (uint)entryKey[2] << 8) + ((uint)previous << 3);
		ushort noise = 0;
		for (int i = 0; i < count; i++)
		{
			if ((i & 1) == 0)
			{
				generator = generator * 214013 + 2531011;
				noise = (ushort)(generator >> 16);
			}
			byte mix = (byte)noise;
			noise >>= 8;
			byte current = data[i];
			data[i] = (byte)(keySeed ^ current ^ (previous + 3) ^ mix);
			previous = current;
		}
		if ((token != null) != (checkedState != expectedState))
		{
			for (int i = 0; i < length; i++)
			{
				byte b = token[7 & i];
				b = (byte)(b << 3 | b >> 5);
				data[i] = (byte)(data[i] ^ b);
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
			outputLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
			output = new byte[outputLength];
			Decompress(data, 4, output);
		}
		if (ascii && adjustedState == expectedState - 12)
		{
			char[] chars = new char[outputLength];
			for (int i = 0; i < outputLength; i++)
			{
				chars[i] = (char)output[i];
			}
			value = new string(chars);
		}
		else
		{
			value = Encoding.Unicode.GetString(output, 0, output.Length);
		}
		adjustedState += (127 + (adjustedState & 3)) << 5;
		if (adjustedState != expectedState - 12 + ((127 + ((expectedState - 12) & 3)) << 5))
		{
			int fallback = (id + length) ^ 936568 ^ (adjustedState & 1293);
			StringBuilder format = new StringBuilder();
			format.Append((char)(byte)(-1344465032 - seed - offset));
			value = fallback.ToString(format.ToString());
		}
		if (!transient & cacheResult)
		{
			value = string.Intern(value);
			cache[id] = value;
			if (cache.Count == 459)
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(cache, ref lockTaken);
					reader.Close();
					reader = null;
					sharedKey = null;
					publicKeyToken = null;
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(cache);
					}
				}
			}
		}
		return value;
	}

	private static AssemblyName GetAssemblyName(Assembly assembly)
	{
		try
		{
			return assembly.GetName();
		}
		catch
		{
			return new AssemblyName(assembly.FullName);
		}
	}

	private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
	{
		byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
		if (publicKeyToken != null && publicKeyToken.Length == 0)
		{
			publicKeyToken = null;
		}
		return publicKeyToken;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsTrustedCaller(StackTrace stackTrace, int frameIndex)
	{
		int index = frameIndex + 1;
		StackFrame stackFrame = stackTrace.GetFrame(index);
		Assembly assembly = stackFrame != null ? stackFrame.GetMethod()?.DeclaringType?.Assembly : null;
		if (assembly != null)
		{
			AssemblyName assemblyName = GetAssemblyName(assembly);
			byte[] array = GetPublicKeyToken(assemblyName);
			if (array != null && array.Length == 8 && array[0] == 183 && array[7] == 137)
			{
				return true;
			}
		}
		while (true)
		{
			stackFrame = stackTrace.GetFrame(++index);
			if (stackFrame == null)
			{
				break;
			}
			assembly = stackFrame.GetMethod()?.DeclaringType?.Assembly;
			if (assembly != null && assembly == typeof(StringResolver).Assembly)
			{
				return true;
			}
		}
		return false;
	}

	private static void Decompress(byte[] source, int offset, byte[] target)
	{
		int written = 0;
		int control = 0;
		int mask = 128;
		int length = target.Length;
		while (written < length)
		{
			if ((mask <<= 1) == 256)
			{
				mask = 1;
				control = source[offset++];
			}
			if ((control & mask) != 0)
			{
				int count = (source[offset] >> 2) + 3;
				int distance = (source[offset] << 8 | source[offset + 1]) & 1023;
				offset += 2;
				int from = written - distance;
				if (from < 0)
				{
					return;
				}
				while (--count >= 0 && written < length)
				{
					target[written++] = target[from++];
				}
			}
			else
			{
				target[written++] = source[offset++];
			}
		}
	}

	private sealed class BinaryStreamReader
	{
		private Stream stream;

		private byte[] buffer;

		public BinaryStreamReader(Stream stream)
		{
			this.stream = stream;
			buffer = new byte[4];
		}

		public Stream GetStream()
		{
			return stream;
		}

		public short ReadInt16()
		{
			FillBuffer(2);
			return (short)(buffer[0] | buffer[1] << 8);
		}

		public int ReadInt32()
		{
			FillBuffer(4);
			return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
		}

		private static void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		private void FillBuffer(int count)
		{
			int total = 0;
			int read;
			if (count == 1)
			{
				read = stream.ReadByte();
				if (read == -1)
				{
					ThrowEndOfStream();
				}
				buffer[0] = (byte)read;
				return;
			}
			do
			{
				read = stream.Read(buffer, total, count - total);
				if (read == 0)
				{
					ThrowEndOfStream();
				}
				total += read;
			}
			while (total < count);
		}

		public void Close()
		{
			Stream current = stream;
			stream = null;
			if (current != null)
			{
				current.Close();
			}
			buffer = null;
		}

		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] result = new byte[count];
			int total = 0;
			do
			{
				int read = stream.Read(result, total, count);
				if (read == 0)
				{
					break;
				}
				total += read;
				count -= read;
			}
			while (count > 0);
			if (total != result.Length)
			{
				byte[] trimmed = new byte[total];
				Buffer.BlockCopy(result, 0, trimmed, 0, total);
				result = trimmed;
			}
			return result;
		}
	}
}
[DebuggerStepThrough]
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public sealed class BoolCompletedEventArgs : AsyncCompletedEventArgs
{
	private object[] results;

	internal BoolCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
		: base(exception, cancelled, userState)
	{
		this.results = results;
	}

	public bool GetResult()
	{
		RaiseExceptionIfNecessary();
		return (bool)results[0];
	}
}
internal sealed class ConfigurationStore : CatalogItemAdapter, IConfigSource, ICatalogItemAccessor
{
	private readonly Dictionary<string, string> settings;

	private Guid? guid;

	public ConfigurationStore(string path, CatalogEntry entry)
		: base(ItemPath2.CreatePlain(path), entry)
	{
		settings = new Dictionary<string, string>();
		guid = null;
	}

	private void LoadSetting(string name)
	{
		if (!settings.ContainsKey(name))
		{
			settings[name] = Context().GetProperty(name);
		}
	}

	public bool HasSetting(string name)
	{
		if (name == null)
		{
			throw new ArgumentNullException(StringResolver.GetString(-1851571704));
		}
		LoadSetting(name);
		return settings.ContainsKey(name) && settings[name] != null;
	}

	public string GetSettingValue(string name)
	{
		if (name == null)
		{
			throw new ArgumentNullException(StringResolver.GetString(-1851571649));
		}
		LoadSetting(name);
		return settings[name];
	}

	public string GetRequiredValue(string name)
	{
		if (name == null)
		{
			throw new ArgumentNullException(StringResolver.GetString(-1851571662));
		}
		return GetSettingValue(name);
	}

	public bool HasDefaultValue()
	{
		return HasSetting(StringResolver.GetString(-1851570396));
	}

	public string GetDefaultValue()
	{
		return GetSettingValue(StringResolver.GetString(-1851570396));
	}

	public string GetRequiredDefaultValue()
	{
		return GetRequiredValue(StringResolver.GetString(-1851570396));
	}

	public bool HasGuidValue()
	{
		return guid.HasValue || HasSetting(StringResolver.GetString(-1851572016));
	}

	public Guid GetGuid()
	{
		if (!guid.HasValue)
		{
			guid = new Guid(GetSettingValue(StringResolver.GetString(-1851572016)));
		}
		return guid.Value;
	}

	IItemPath IConfigSource.Source() => PathReference();

	string IConfigSource.GetRequiredName() => GetRequiredDefaultValue();

	public Guid? GetOptionalGuid()
	{
		if (guid.HasValue)
		{
			return guid;
		}
		if (!HasSetting(StringResolver.GetString(-1851572016)))
		{
			return null;
		}
		guid = new Guid(GetSettingValue(StringResolver.GetString(-1851572016)));
		return guid;
	}
}
[DebuggerStepThrough]
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public sealed class ItemParameterCompletedEventArgs : AsyncCompletedEventArgs
{
	private object[] results;

	internal ItemParameterCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
		: base(exception, cancelled, userState)
	{
		this.results = results;
	}

	public ItemParameter[] GetResult()
	{
		RaiseExceptionIfNecessary();
		return (ItemParameter[])results[0];
	}
}
internal static class NameResolver
{
	public static string Resolve(string path)
	{
		return PathUtility.GetLastSegment(path);
	}
}
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
[DebuggerStepThrough]
public sealed class ModelItemCompletedEventArgs : AsyncCompletedEventArgs
{
	private object[] results;

	internal ModelItemCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
		: base(exception, cancelled, userState)
	{
		this.results = results;
	}

	public ModelItem[] GetResult()
	{
		RaiseExceptionIfNecessary();
		return (ModelItem[])results[0];
	}
}
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
[DebuggerStepThrough]
public sealed class PolicyCompletedEventArgs : AsyncCompletedEventArgs
{
	private object[] results;

	internal PolicyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
		: base(exception, cancelled, userState)
	{
		this.results = results;
	}

	public Policy[] GetResult()
	{
		RaiseExceptionIfNecessary();
		return (Policy[])results[0];
	}
}
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
[DebuggerStepThrough]
public sealed class SubscriptionCompletedEventArgs : AsyncCompletedEventArgs
{
	private object[] results;

	internal SubscriptionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
		: base(exception, cancelled, userState)
	{
		this.results = results;
	}

	public Subscription[] GetResult()
	{
		RaiseExceptionIfNecessary();
		return (Subscription[])results[0];
	}
}

/*
 * Wraps calls into a native attribute library so that node attributes can be read and written as
 * .NET values. Fixed-size scalars are pinned and passed straight through. Strings and arrays whose
 * size is not known ahead go through one of two retry loops. GetFuncString counts in UTF-16
 * characters and GetDataAsArray counts in bytes; each grows its unmanaged buffer and repeats the
 * call until the native side stops asking for more. Setters marshal the value into a buffer,
 * compute its byte size, and call the matching AcnSetAttribute overload.
 */
using System;
using System.Runtime.InteropServices;

namespace Ellavan.AuditCore.Internal
{
	internal static class InternalNodeUtils
	{
		/// <summary>
		/// Initial buffer size for both retry loops. GetFuncString reads it as 32 characters, so it
		/// allocates 64 bytes. GetDataAsArray reads it as 32 bytes.
		/// </summary>
		private const uint cStartingBufferSize = 32;

		/// <summary>
		/// Returns the string alone, without the status.
		/// </summary>
		public static string GetFuncString(StringGetter getter)
		{
			string retVal = null;
			Hrx res = (Hrx)GetFuncString(getter, out retVal);
			return retVal;
		}

		/// <summary>
		/// The getter receives the buffer and its capacity in characters, and writes back the
		/// character count it filled or needs. The loop repeats only while that count exceeds the
		/// capacity and the status is the one specific failure code.
		/// </summary>
		public static HRes GetFuncString(StringGetter getter, out string retVal)
		{
			HRes res;
			UIntPtr bufSize = new UIntPtr(cStartingBufferSize);
			IntPtr buffer = IntPtr.Zero;
			try
			{
				bool needReAlloc = false;
				do
				{
					// Snapshot of the capacity for this pass, which is compared with the getter's
					// updated count afterwards.
					uint nBufSize = bufSize.ToUInt32();
					// (char symbol) = 2bytes
					if (buffer == IntPtr.Zero)
						buffer = Marshal.AllocHGlobal((IntPtr)(nBufSize * 2));
					else
						buffer = Marshal.ReAllocHGlobal(buffer, (IntPtr)(nBufSize * 2));

					res = getter(buffer, ref bufSize);

					// Both conditions are needed. A larger count returned with any other failure
					// status ends the loop, so it never retries forever on a real error.
					needReAlloc = bufSize.ToUInt32() > nBufSize && res == unchecked((int)0x8007007A);
				}
				while (needReAlloc);
				// The count is treated as including one terminating character, which is dropped. A
				// count of 4 yields a 3-character string. A zero count or a failed status yields
				// null.
				retVal = (res.Succeeded() && bufSize.ToUInt32() > 0) ? Marshal.PtrToStringUni(buffer, (int)((uint)bufSize - 1)) : null;
			}
			finally
			{
				// Runs even when the getter throws, so the unmanaged buffer is always released.
				Marshal.FreeHGlobal(buffer);
			}
			return res;
		}

		/// <summary>
		/// Overloads of one entry point that differ only in how buffers are passed: raw pointers,
		/// IntPtr, or a managed Guid array. The all-pointer AcnGetAttribute overload lets
		/// CheckAttribute pass null for the type, buffer and size.
		/// </summary>
		internal unsafe class NativeMethods
		{
			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnGetAttribute(ACNodeHandle hNode, [MarshalAs(UnmanagedType.LPWStr)] string attrName,
				ref AttributeType desType, void* pDstBuf, ref UIntPtr bufSize, out AttributeType originalType);

			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnGetAttribute(ACNodeHandle hNode, [MarshalAs(UnmanagedType.LPWStr)] string attrName,
				AttributeType* desType, void* pDstBuf, UIntPtr* bufSize, out AttributeType originalType);

			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnGetAttribute(ACNodeHandle hNode, [MarshalAs(UnmanagedType.LPWStr)] string attrName,
				ref AttributeType desType, IntPtr pDstBuf, ref UIntPtr bufSize, out AttributeType originalType);

			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnSetAttribute(ACNodeHandle hNode, [MarshalAs(UnmanagedType.LPWStr)] string attrName,
				AttributeType type, void* pSrcBuf, UIntPtr bufSize);

			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnSetAttribute(ACNodeHandle hNode, [MarshalAs(UnmanagedType.LPWStr)] string attrName,
				AttributeType type, IntPtr pSrcBuf, UIntPtr bufSize);

			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnSetAttribute(ACNodeHandle hNode, [MarshalAs(UnmanagedType.LPWStr)] string attrName,
				AttributeType type, Guid[] guids, UIntPtr bufSize);

			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnGetAttributeNames(ACNodeHandle hNode, IntPtr strName, ref UIntPtr bufSize);
		}

		#region AttributeLevel services

		/// <summary>
		/// Sizes here are byte counts. StringGetter below counts characters instead.
		/// </summary>
		public delegate HRes DataRequestor(IntPtr buffer, uint bufSize, out uint retSize);

		/// <summary>
		/// Copies one byte per element into a pinned managed array. An empty size returns an empty
		/// array without touching the buffer.
		/// </summary>
		public static unsafe bool[] CopyBufferToArrayOfBools(IntPtr buffer, uint size)
		{
			var result = new bool[size];
			if (size > 0)
			{
				fixed (bool* res = result)
				{
					bool* pBuffer = (bool*)buffer.ToPointer();
					for (int i = 0; i < size; i++)
						res[i] = pBuffer[i];
				}
			}
			return result;
		}

		public static T[] CopyBufferToArray<T>(IntPtr buffer, uint size) where T : struct
		{
			var type = typeof(T);
			// bool is routed separately because Marshal.SizeOf reports 4 bytes for bool, while the
			// native buffer holds one byte per value. The cast with as succeeds because T is bool
			// here.
			if (type == typeof(bool))
				return CopyBufferToArrayOfBools(buffer, size) as T[];
			else
			{
				int nTSize = Marshal.SizeOf(type);
				// Any trailing bytes that do not fill a whole element are ignored. For example,
				// Guid is 16 bytes, so 50 bytes give 3 elements.
				int count = (int)size / nTSize;
				T[] result = new T[count];
				long p = buffer.ToInt64();
				for (int i = 0; i < count; i++)
				{
					result[i] = (T)Marshal.PtrToStructure((IntPtr)p, type);
					p += nTSize;
				}
				return result;
			}
		}

		/// <summary>
		/// Same retry idea as GetFuncString, but in bytes. The requestor reports the needed size,
		/// and the buffer is reallocated to exactly that size before retrying.
		/// </summary>
		public static HRes GetDataAsArray<T>(DataRequestor fnRequestor, out T[] result) where T : struct
		{
			result = null;
			HRes res;
			uint bufSize = cStartingBufferSize;
			IntPtr buffer = Marshal.AllocHGlobal((IntPtr)bufSize);
			try
			{
				uint retSize = 0;
				bool needReAlloc;
				do
				{
					needReAlloc = false;
					res = fnRequestor(buffer, bufSize, out retSize);
					// Grows only when more bytes are needed and the status is that specific
					// failure code. Any other result ends the loop.
					if (retSize > bufSize && res == unchecked((int)0x8007007A))
					{
						bufSize = retSize;
						buffer = Marshal.ReAllocHGlobal(buffer, (IntPtr)bufSize);
						needReAlloc = true;
					}
				}
				while (needReAlloc);
				// retSize is taken as the byte count of valid data from the last call. On failure
				// result stays null.
				if (res.Succeeded())
					result = CopyBufferToArray<T>(buffer, retSize);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
			return res;
		}
		#endregion

		public static HRes CheckAttribute(ACNodeHandle hNode, string attrName)
		{
			AttributeType originalType = AttributeType.atEmpty;
			return CheckAttribute(hNode, attrName, out originalType);
		}

		/// <summary>
		/// Passes null for the desired type, buffer and size, so no value is copied. Only the
		/// status and the stored type come back.
		/// </summary>
		public static unsafe HRes CheckAttribute(ACNodeHandle hNode, string attrName, out AttributeType originalType)
		{
			return (HRes)NativeMethods.AcnGetAttribute(hNode, attrName, null, null, null, out originalType);
		}

		#region GetAttribute

		/// <summary>
		/// Sizes are in UTF-16 characters, both on input and as written back.
		/// </summary>
		public delegate HRes StringGetter(IntPtr dstBuf, ref UIntPtr bufSize);

		/// <summary>
		/// Like the other value-only getters below, this calls the status-returning overload and
		/// returns the value alone.
		/// </summary>
		public static string GetAttrString(ACNodeHandle hNode, string attrName)
		{
			string val = null;
			Hrx res = (Hrx)GetAttrString(hNode, attrName, out val);
			return val;
		}

		public static int GetAttrInt32(ACNodeHandle hNode, string attrName)
		{
			int val = 0;
			Hrx res = (Hrx)GetAttrInt32(hNode, attrName, out val);
			return val;
		}

		public static uint GetAttrUInt32(ACNodeHandle hNode, string attrName)
		{
			uint val = 0;
			Hrx res = (Hrx)GetAttrUInt32(hNode, attrName, out val);
			return val;
		}

		public static long GetAttrInt64(ACNodeHandle hNode, string attrName)
		{
			long val = 0;
			Hrx res = (Hrx)GetAttrInt64(hNode, attrName, out val);
			return val;
		}

		public static ulong GetAttrUInt64(ACNodeHandle hNode, string attrName)
		{
			ulong val = 0;
			Hrx res = (Hrx)GetAttrUInt64(hNode, attrName, out val);
			return val;
		}

		public static bool GetAttrBool(ACNodeHandle hNode, string attrName)
		{
			bool val = false;
			Hrx res = (Hrx)GetAttrBool(hNode, attrName, out val);
			return val;
		}

		public static HRes GetAttrStringEx(ACNodeHandle hNode, string attrName, AttributeType desType, out string strVal)
		{
			AttributeType originalType = AttributeType.atEmpty;
			// The native call works in bytes, so the character capacity is doubled on the way in
			// and halved on the way out. For example, a 32-character buffer is passed as 64 bytes.
			// If the native side needs 200 bytes, the count becomes 100 characters. That exceeds
			// 32, so GetFuncString retries with 200 bytes.
			StringGetter fnGetter = delegate (IntPtr dstBuf, ref UIntPtr bufSize)
			{
				UIntPtr nChSize = new UIntPtr(bufSize.ToUInt32() * 2);
				HRes cRes = (HRes)NativeMethods.AcnGetAttribute(hNode, attrName, ref desType, dstBuf, ref nChSize, out originalType);
				bufSize = new UIntPtr(((UIntPtr)nChSize).ToUInt32() / 2);
				return cRes;
			};
			return GetFuncString(fnGetter, out strVal);
		}

		public static HRes GetAttrString(ACNodeHandle hNode, string attrName, out string strVal)
		{
			return GetAttrStringEx(hNode, attrName, AttributeType.atString16, out strVal);
		}

		/// <summary>
		/// Pins the caller's out variable so the native call writes the value straight into it. The
		/// capacity is exactly sizeof(int), and the desired type is fixed to atInt32. The four
		/// getters below follow the same pattern.
		/// </summary>
		public static unsafe HRes GetAttrInt32(ACNodeHandle hNode, string attrName, out int iVal)
		{
			AttributeType originalType = AttributeType.atEmpty;
			fixed (int* res = &iVal)
			{
				const uint bufSize = sizeof(int);
				AttributeType type = AttributeType.atInt32;
				UIntPtr uStoreSize = (UIntPtr)bufSize;

				return (HRes)NativeMethods.AcnGetAttribute(hNode, attrName, ref type, res, ref uStoreSize, out originalType);
			}
		}

		public static unsafe HRes GetAttrUInt32(ACNodeHandle hNode, string attrName, out uint uVal)
		{
			AttributeType originalType = AttributeType.atEmpty;
			fixed (uint* res = &uVal)
			{
				const uint bufSize = sizeof(uint);
				AttributeType type = AttributeType.atUInt32;
				UIntPtr uStoreSize = (UIntPtr)bufSize;

				return (HRes)NativeMethods.AcnGetAttribute(hNode, attrName, ref type, res, ref uStoreSize, out originalType);
			}
		}

		public static unsafe HRes GetAttrInt64(ACNodeHandle hNode, string attrName, out long lVal)
		{
			AttributeType originalType = AttributeType.atEmpty;
			fixed (long* res = &lVal)
			{
				const uint bufSize = sizeof(long);
				AttributeType type = AttributeType.atInt64;
				UIntPtr uStoreSize = (UIntPtr)bufSize;

				return (HRes)NativeMethods.AcnGetAttribute(hNode, attrName, ref type, res, ref uStoreSize, out originalType);
			}
		}

		public static unsafe HRes GetAttrUInt64(ACNodeHandle hNode, string attrName, out ulong ulVal)
		{
			AttributeType originalType = AttributeType.atEmpty;
			fixed (ulong* res = &ulVal)
			{
				const uint bufSize = sizeof(ulong);
				AttributeType type = AttributeType.atUInt64;
				UIntPtr uStoreSize = (UIntPtr)bufSize;

				return (HRes)NativeMethods.AcnGetAttribute(hNode, attrName, ref type, res, ref uStoreSize, out originalType);
			}
		}

		public static unsafe HRes GetAttrBool(ACNodeHandle hNode, string attrName, out bool bVal)
		{
			AttributeType originalType = AttributeType.atEmpty;
			fixed (bool* res = &bVal)
			{
				const uint bufSize = sizeof(bool);
				AttributeType type = AttributeType.atBool;
				UIntPtr uStoreSize = new UIntPtr(bufSize);

				return (HRes)NativeMethods.AcnGetAttribute(hNode, attrName, ref type, res, ref uStoreSize, out originalType);
			}
		}

		/// <summary>
		/// Reads through the array path with type atUuid and takes the first element. On failure
		/// the value is Guid.Empty and the status is returned.
		/// </summary>
		public static HRes GetAttrGuid(ACNodeHandle hNode, string attrName, out Guid val)
		{
			Guid[] guids;
			HRes res = GetAttrFixedMV(hNode, attrName, AttributeType.atUuid, out guids);
			if (res.Succeeded())
			{
				val = guids[0];
				return res;
			}
			val = Guid.Empty;
			return res;
		}

		public static Guid GetAttrGuid(ACNodeHandle hNode, string attrName)
		{
			Guid[] guids;
			Hrx res = (Hrx)GetAttrFixedMV<Guid>(hNode, attrName, AttributeType.atUuid, out guids);
			return guids[0];
		}

		/// <summary>
		/// Adapts AcnGetAttribute to the DataRequestor shape. It converts the byte capacity to
		/// UIntPtr and reports back the byte count the native side wrote or needs.
		/// </summary>
		public static HRes AttributeDataRequestor(ACNodeHandle hNode, string attrName, AttributeType desType, IntPtr buffer,
			uint bufSize, out uint retSize)
		{
			AttributeType originalType = AttributeType.atEmpty;
			UIntPtr nStoreSize = new UIntPtr(bufSize);
			HRes res = (HRes)NativeMethods.AcnGetAttribute(hNode, attrName, ref desType, buffer, ref nStoreSize, out originalType);
			retSize = nStoreSize.ToUInt32();
			return res;
		}

		/// <summary>
		/// Connects GetDataAsArray to AttributeDataRequestor for the given node, name and desired
		/// type.
		/// </summary>
		public static HRes GetAttrFixedMV<T>(ACNodeHandle hNode, string attrName, AttributeType desType, out T[] arVals) where T : struct
		{
			return GetDataAsArray<T>(delegate (IntPtr buffer, uint bufSize, out uint retSize)
			{
				return AttributeDataRequestor(hNode, attrName, desType, buffer, bufSize, out retSize);
			}, out arVals);
		}

		public static T[] GetAttrFixedMV<T>(ACNodeHandle hNode, string attrName, AttributeType desType) where T : struct
		{
			T[] arVals;
			Hrx res = (Hrx)GetAttrFixedMV<T>(hNode, attrName, desType, out arVals);
			return arVals;
		}

		/// <summary>
		/// The values come back as one string with entries separated by null characters, and are
		/// split apart here. A null string gives an empty array.
		/// </summary>
		public static HRes GetAttrMVString(ACNodeHandle hNode, string attrName, AttributeType desType, out string[] arVals)
		{
			string strVal;
			HRes res = GetAttrStringEx(hNode, attrName, AttributeType.atMVString16, out strVal);
			if (strVal != null)
				arVals = strVal.Split('\0');
			else
				arVals = new string[0];
			return res;
		}

		public static string[] GetAttrMVString(ACNodeHandle hNode, string attrName, AttributeType desType)
		{
			string[] arVals;
			Hrx res = (Hrx)GetAttrMVString(hNode, attrName, desType, out arVals);
			return arVals;
		}

		/// <summary>
		/// Unlike GetAttrStringEx, no byte/character conversion is made; the native size is passed
		/// to GetFuncString as is.
		/// </summary>
		public static string GetAttrNames(ACNodeHandle hNode)
		{
			StringGetter fnGetter = (IntPtr dstBuf, ref UIntPtr bufSize) => (HRes)NativeMethods.AcnGetAttributeNames(hNode, dstBuf, ref bufSize);
			return GetFuncString(fnGetter);
		}

		#endregion GetAttribute

		#region SetAttribute

		/// <summary>
		/// Writes the empty type with a null buffer and zero size.
		/// </summary>
		public static void SetEmptyAttr(ACNodeHandle hNode, string attrName)
		{
			AttributeType type = AttributeType.atEmpty;
			Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, type, IntPtr.Zero, UIntPtr.Zero);
		}

		public static void SetAttrValue(ACNodeHandle hNode, string attrName, string strVal)
		{
			AttributeType type = AttributeType.atString16;
			IntPtr pStr = Marshal.StringToHGlobalUni(strVal);
			try
			{
				// Byte size includes the terminating null character. For example, "abc" gives (3 +
				// 1) * 2 = 8 bytes.
				UIntPtr bufSize = (UIntPtr)(ulong)((strVal.Length + 1) * 2);
				Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, type, pStr, bufSize);
			}
			finally
			{
				Marshal.FreeHGlobal(pStr);
			}
		}

		/// <summary>
		/// Passes the address of the parameter itself with its exact size. The other scalar setters
		/// below do the same.
		/// </summary>
		public static unsafe void SetAttrValue(ACNodeHandle hNode, string attrName, int iVal)
		{
			AttributeType type = AttributeType.atInt32;
			UIntPtr bufSize = (UIntPtr)sizeof(int);
			Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, type, &iVal, bufSize);
		}

		public static unsafe void SetAttrValue(ACNodeHandle hNode, string attrName, uint uVal)
		{
			AttributeType type = AttributeType.atUInt32;
			UIntPtr bufSize = (UIntPtr)sizeof(uint);
			Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, type, &uVal, bufSize);
		}

		public static unsafe void SetAttrValue(ACNodeHandle hNode, string attrName, long lVal)
		{
			AttributeType type = AttributeType.atInt64;
			UIntPtr bufSize = (UIntPtr)sizeof(long);
			Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, type, &lVal, bufSize);
		}

		public static unsafe void SetAttrValue(ACNodeHandle hNode, string attrName, ulong ulVal)
		{
			AttributeType type = AttributeType.atUInt64;
			UIntPtr bufSize = (UIntPtr)sizeof(ulong);
			Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, type, &ulVal, bufSize);
		}

		public static unsafe void SetAttrValue(ACNodeHandle hNode, string attrName, bool bVal)
		{
			AttributeType type = AttributeType.atBool;
			UIntPtr bufSize = new UIntPtr(sizeof(bool));
			Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, type, &bVal, bufSize);
		}

		/// <summary>
		/// Entries are joined with null characters to match the layout GetAttrMVString splits. For
		/// example, {"a","bc"} becomes a 4-character string, sent as (4 + 1) * 2 = 10 bytes. An
		/// empty array sends a null pointer and zero size.
		/// </summary>
		public static void SetAttrValue(ACNodeHandle hNode, string attrName, string[] strVals)
		{
			string strAll = null;
			if (strVals.Length > 0)
				strAll = string.Join("\0", strVals);
			IntPtr pStr = strAll == null ? IntPtr.Zero : Marshal.StringToHGlobalUni(strAll);
			UIntPtr bufSize = strAll == null ? UIntPtr.Zero : (UIntPtr)(ulong)((strAll.Length + 1) * 2);
			try
			{
				Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, AttributeType.atMVString16, pStr, bufSize);
			}
			finally
			{
				Marshal.FreeHGlobal(pStr);
			}
		}

		/// <summary>
		/// A blob's size is its byte length. The array is pinned only for the duration of the call.
		/// </summary>
		public static unsafe void SetAttrValue(ACNodeHandle hNode, string attrName, byte[] binary)
		{
			UIntPtr bufSize = (UIntPtr)(ulong)(binary.Length);
			fixed (byte* ptr = binary)
			{
				Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, AttributeType.atBlob, ptr, bufSize);
			}
		}

		/// <summary>
		/// Size is element count times element size, so 3 ints give 12 bytes. The other array
		/// setters below follow the same pattern.
		/// </summary>
		public static unsafe void SetAttrValue(ACNodeHandle hNode, string attrName, int[] iVals)
		{
			const int elSize = sizeof(int);
			UIntPtr bufSize = (UIntPtr)(ulong)(iVals.Length * elSize);
			fixed (int* p = iVals)
			{
				Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, AttributeType.atMVInt32, p, bufSize);
			}
		}

		public static unsafe void SetAttrValue(ACNodeHandle hNode, string attrName, uint[] uVals)
		{
			const int elSize = sizeof(uint);
			UIntPtr bufSize = (UIntPtr)(ulong)(uVals.Length * elSize);
			fixed (uint* p = uVals)
			{
				Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, AttributeType.atMVUInt32, p, bufSize);
			}
		}

		public static unsafe void SetAttrValue(ACNodeHandle hNode, string attrName, long[] lVals)
		{
			const int elSize = sizeof(long);
			UIntPtr bufSize = (UIntPtr)(ulong)(lVals.Length * elSize);
			fixed (long* p = lVals)
			{
				Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, AttributeType.atMVInt64, p, bufSize);
			}
		}

		public static unsafe void SetAttrValue(ACNodeHandle hNode, string attrName, ulong[] ulVals)
		{
			const int elSize = sizeof(ulong);
			UIntPtr bufSize = (UIntPtr)(ulong)(ulVals.Length * elSize);
			fixed (ulong* p = ulVals)
			{
				Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, AttributeType.atMVUInt64, p, bufSize);
			}
		}

		public static unsafe void SetAttrValue(ACNodeHandle hNode, string attrName, bool[] bVals)
		{
			const int elSize = sizeof(bool);
			UIntPtr bufSize = (UIntPtr)(ulong)(bVals.Length * elSize);
			fixed (bool* p = bVals)
			{
				Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, AttributeType.atMVBool, p, bufSize);
			}
		}

		public static void SetAttrValue(ACNodeHandle hNode, string attrName, Guid val)
		{
			// A single Guid goes as one 16-byte value of type atUuid.
			UIntPtr bufSize = (UIntPtr)(ulong)Marshal.SizeOf(typeof(Guid));
			Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, AttributeType.atUuid, new Guid[] { val }, bufSize);
		}

		/// <summary>
		/// The Guid array is passed through the managed-array overload. Two Guids give 2 * 16 = 32
		/// bytes, with type atMVUuid.
		/// </summary>
		public static void SetAttrValue(ACNodeHandle hNode, string attrName, Guid[] vals)
		{
			UIntPtr bufSize = (UIntPtr)(ulong)(vals.Length * Marshal.SizeOf(typeof(Guid)));
			Hrx res = (Hrx)NativeMethods.AcnSetAttribute(hNode, attrName, AttributeType.atMVUuid, vals, bufSize);
		}

		#endregion SetAttribute
	}
}

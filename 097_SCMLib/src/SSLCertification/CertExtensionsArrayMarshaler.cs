/*
 * Turns an X509Extension array into a native CertExtensionsArray for a P/Invoke call. The result
 * is a header struct that points at one contiguous block of CertExtension structs, each with its
 * own allocated copy of the extension's encoded bytes. CleanUpNativeData walks the same layout to
 * free the byte buffers, then the struct block, then the header, so it only works on pointers
 * returned by MarshalManagedToNative. Only the managed-to-native direction is implemented.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace SCMLib.SSLCertification
{
    /// <summary>
    /// This custom marshaler maps System.Security.Cryptography.X509Certificates.X509Extension[] to CertExtensionsArray
    /// </summary>
    internal class CertExtensionsArrayMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// GetInstance hands this one shared instance to the interop runtime and ignores the
        /// cookie.
        /// </summary>
        private static CertExtensionsArrayMarshaler instance = new CertExtensionsArrayMarshaler();

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return null;
        }

        // Called just before invoking the method.
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            X509Extension[] extList = managedObj as X509Extension[];
            if (extList == null)
            {
                throw new ArgumentOutOfRangeException("managedObj", managedObj.GetType(), typeof(X509Extension[]).ToString());
            }

            CertExtensionsArray certExtensionsArray = new CertExtensionsArray();
            certExtensionsArray.cExtension = extList.Length;
            int structSize = Marshal.SizeOf(typeof(CertExtension));
            // Every CertExtension sits back to back in this one block; if structSize were 24,
            // element i would start at base + i*24, so the third would start at base + 48.
            certExtensionsArray.rgExtension = Marshal.AllocHGlobal(certExtensionsArray.cExtension * structSize);
            for (int i = 0; i < certExtensionsArray.cExtension; ++i)
            {
                IntPtr ptr = new IntPtr(((IntPtr)certExtensionsArray.rgExtension).ToInt64() + i * structSize);
                CertExtension certExtension = new CertExtension();
                X509Extension ourExt = extList[i];
                certExtension.fCritical = ourExt.Critical;
                certExtension.pszObjId = ourExt.Oid.Value;
                certExtension.Value = new CryptoApiBlob();
                byte[] encodedExt = ourExt.RawData;
                // When RawData is null the blob keeps a zero length and a null pointer, and
                // FreeHGlobal in cleanup does nothing for a null pointer.
                if (encodedExt != null)
                {
                    certExtension.Value.cbData = encodedExt.Length;
                    certExtension.Value.pbData = Marshal.AllocHGlobal(encodedExt.Length);
                    Marshal.Copy(encodedExt, 0, certExtension.Value.pbData, encodedExt.Length);
                }
                // fDeleteOld is false because the destination is freshly allocated memory with no
                // earlier structure to release.
                Marshal.StructureToPtr(certExtension, ptr, false);
            }
            IntPtr pnativeArray = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CertExtensionsArray)));
            Marshal.StructureToPtr(certExtensionsArray, pnativeArray, false);
            return pnativeArray;
        }

        // Called just after invoking the method.
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            CertExtensionsArray nativeArray = (CertExtensionsArray)Marshal.PtrToStructure(pNativeData, typeof(CertExtensionsArray));
            int structSize = Marshal.SizeOf(typeof(CertExtension));
            // Each element is read back to find its pbData buffer before the block that holds it
            // is freed.
            for (int i = 0; i < nativeArray.cExtension; ++i)
            {
                CertExtension certExtension = (CertExtension)Marshal.PtrToStructure(new IntPtr(((IntPtr)nativeArray.rgExtension).ToInt64() + i * structSize), typeof(CertExtension));
                Marshal.FreeHGlobal(certExtension.Value.pbData);
            }
            Marshal.FreeHGlobal(nativeArray.rgExtension);
            Marshal.FreeHGlobal(pNativeData);
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        // The size of a buffer that must be allocated to hold a C# representation of the data.
        public int GetNativeDataSize()
        {
            return -1; // not a value type
        }

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return instance;
        }
    }
}

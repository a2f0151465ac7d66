/*
 * Lists the key containers of a CNG key storage provider by calling NCrypt directly. The provider
 * is opened by name, keys are read one at a time until the end status comes back, and each native
 * name record is copied into a managed list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32.SafeHandles;

namespace SCMLib.SSLCertification {
    internal static class KeyStorageHelper {

        public static ICollection<NCryptKeyName> EnumerateKeyContainers(CngProvider cngProvider, bool isMachineKeyStore) {
            var result = new List<NCryptKeyName>();
            SafeNCryptProviderHandle safeNCryptProviderHandle = null;
            IntPtr enumState = IntPtr.Zero;
            // Silent is always set; MachineKey is added only for the machine store, so the same
            // provider shows a different set of keys.
            var keyOpenOptions = CngKeyOpenOptions.Silent;
            if(isMachineKeyStore)
                keyOpenOptions |= CngKeyOpenOptions.MachineKey;
            try {
                var error = NativeMethods.NCryptOpenStorageProvider(out safeNCryptProviderHandle, cngProvider.Provider, 0);
                if(error != 0)
                    throw new CryptographicException(error);
                while(true) {
                    IntPtr ppKeyName;
                    // enumState holds the position between calls, so it must be reused and not
                    // reset inside the loop.
                    error = NativeMethods.NCryptEnumKeys(safeNCryptProviderHandle, null, out ppKeyName, ref enumState, (int)keyOpenOptions);
                    // This status ends the loop normally; any other nonzero code throws.
                    if(error == unchecked((int)0x8009002A))
                        break;
                    if(error != 0)
                        throw new CryptographicException(error);
                    // The record is copied to managed memory before its native buffer is freed.
                    var item = (NCryptKeyName)Marshal.PtrToStructure(ppKeyName, typeof(NCryptKeyName));
                    NativeMethods.NCryptFreeObject(ppKeyName);
                    result.Add(item);
                }
                return result;
            }
            finally {
                // Runs on success or throw, so the provider handle and enumeration state are
                // released either way.
                if(safeNCryptProviderHandle != null)
                    safeNCryptProviderHandle.Dispose();
                if(enumState != IntPtr.Zero)
                    NativeMethods.NCryptFreeObject(enumState);
            }
        }
    }
}

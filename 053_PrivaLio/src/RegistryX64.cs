/*
 * Opens a registry subkey under HKLM or HKCU through the native RegOpenKeyEx call, so that
 * caller-chosen access flags such as KEY_WOW64_64KEY reach the API, and exposes the result as an
 * ordinary RegistryKey. All the work happens in the constructor. It reads the hive's native handle
 * from RegistryKey's private _hkey field by reflection, passes it to RegOpenKeyEx, wraps the
 * returned handle in a SafeRegistryHandle through a non-public constructor, and builds a
 * RegistryKey around that through another non-public constructor. On failure OpenedKey is null,
 * and ErrorCode and ErrorMessage hold the Win32 result and its text.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32;

namespace PrivaLio
{
    public class RegistryX64
    {
        /// <summary>
        /// Members are combined with | into one access mask, which becomes the sam argument of
        /// RegOpenKeyEx.
        /// </summary>
        [Flags]
        public enum ACCESS_REGISTRY : int
        {
            STANDARD_RIGHTS_REQUIRED = 0xF0000,
            READ_CONTROL = 0x00020000,
            SYNCHRONIZE = 0x00100000,
            STANDARD_RIGHTS_READ = READ_CONTROL,
            STANDARD_RIGHTS_WRITE = READ_CONTROL,
            STANDARD_RIGHTS_EXECUTE = READ_CONTROL,
            STANDARD_RIGHTS_ALL = 0x001F0000,
            KEY_QUERY_VALUE = 0x0001,
            KEY_SET_VALUE = 0x0002,
            KEY_CREATE_SUB_KEY = 0x0004,
            KEY_ENUMERATE_SUB_KEYS = 0x0008,
            KEY_NOTIFY = 0x0010,
            KEY_CREATE_LINK = 0x0020,
            KEY_WOW64_32KEY = 0x0200,
            KEY_WOW64_64KEY = 0x0100,
            /// <summary>
            /// Worked value: 0x20000 | 0x1 | 0x8 | 0x10 = 0x20019. Masking out SYNCHRONIZE
            /// (0x100000) leaves it unchanged, because that bit is not set.
            /// </summary>
            KEY_READ = (STANDARD_RIGHTS_READ | KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY) & ~SYNCHRONIZE,
            /// <summary>
            /// Worked value: 0x1F0000 | 0x3F = 0x1F003F.
            /// </summary>
            KEY_ALL_ACCESS = STANDARD_RIGHTS_ALL | KEY_QUERY_VALUE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY | KEY_CREATE_LINK
        }

        /// <summary>
        /// Reflected private _hkey field of RegistryKey, read to get the root hive's native handle.
        /// </summary>
        private System.Reflection.FieldInfo _RegistryKeyHandle_FieldInfo;

        /// <summary>
        /// Wraps the opened subkey handle with ownsHandle true, so releasing it closes the key.
        /// </summary>
        private System.Runtime.InteropServices.SafeHandle _RegistryXKeyHandle;

        private Microsoft.Win32.RegistryKey _RootKey;

        /// <summary>
        /// Set only when RegOpenKeyEx returns 0; otherwise it stays null.
        /// </summary>
        private Microsoft.Win32.RegistryKey _Opened = null;

        /// <summary>
        /// Win32 result of the open; 0 means success.
        /// </summary>
        private int _ErrorCode = 0;

        private string _ErrorMesssage = string.Empty;

        /// <summary>
        /// The options argument is passed as 0. The return value is a Win32 error code, not an
        /// HRESULT.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(IntPtr hKey, string subKey, uint options, int sam, out IntPtr phkResult);

        public RegistryX64(RegistryHive rh, string keyPath, ACCESS_REGISTRY AccessRegistryFlags)
        {
            System.Diagnostics.Trace.TraceInformation("Trying RegistryX64 for X64 registry read");
            _RegistryKeyHandle_FieldInfo = _GetRegistryKeyHandleField();
            if (rh == RegistryHive.LocalMachine)
            {
                this._RootKey = Registry.LocalMachine;
            }

            if (rh == RegistryHive.CurrentUser)
            {
                this._RootKey = Registry.CurrentUser;
            }

            // DangerousGetHandle yields the raw HKEY of the static root key without adding a
            // reference.
            IntPtr parentHandle = ((SafeHandle)_RegistryKeyHandle_FieldInfo.GetValue(_RootKey)).DangerousGetHandle();
            IntPtr subKeyHandle = System.IntPtr.Zero;
            // Example: KEY_READ | KEY_WOW64_64KEY gives 0x20019 | 0x100 = 0x20119.
            int result = RegOpenKeyEx(parentHandle, keyPath, 0, Convert.ToInt32(AccessRegistryFlags), out subKeyHandle);
            if (result == 0)
            {
                _RegistryXKeyHandle = _CreateSafeHandle(subKeyHandle);
                // Binds a non-public RegistryKey constructor that takes the SafeRegistryHandle and
                // a bool.
                _Opened = (RegistryKey)Activator.CreateInstance(typeof(RegistryKey), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new object[] { _RegistryXKeyHandle, true }, null);
                System.Diagnostics.Trace.TraceInformation("Reading x64 Registry, success");
            }
            else
            {
                System.Diagnostics.Trace.TraceInformation("Reading x64 Registry, failed with error code: " + result.ToString());
                _Opened = null;
                _ErrorCode = (int)result;
                var conv = new HResultConvertToMessage();
                // Turns the numeric error into readable text for ErrorMessage.
                _ErrorMesssage = conv.GetMessage(_ErrorCode);
                System.Diagnostics.Trace.TraceInformation("Attempt to access registry failed with error {0} . Path(If specified): ", _ErrorMesssage);
                if (!string.IsNullOrEmpty(keyPath))
                {
                    System.Diagnostics.Trace.TraceInformation("Attempt to access registry failed with error {0} . Path(If specified): ", keyPath);
                }
                else
                {
                    System.Diagnostics.Trace.TraceInformation("Attempt to access registry failed with error {0} . Path(If specified): ");
                }
            }
        }

        private System.Runtime.InteropServices.SafeHandle _CreateSafeHandle(IntPtr ptrKeyHandle)
        {
            // Looks the type up by full name in the assembly that defines SafeHandle.
            Type safeRegHandle_Type = typeof(SafeHandle).Assembly.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
            // Uses the non-public (IntPtr, bool) constructor, with ownsHandle set to true.
            System.Runtime.InteropServices.SafeHandle sf_result = (System.Runtime.InteropServices.SafeHandle)Activator.CreateInstance(safeRegHandle_Type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { ptrKeyHandle, true }, null);
            return sf_result;
        }

        private System.Reflection.FieldInfo _GetRegistryKeyHandleField()
        {
            System.Reflection.FieldInfo sf_result = typeof(RegistryKey).GetField("_hkey", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return sf_result;
        }

        /// <summary>
        /// Null when the open failed; check ErrorCode before using it.
        /// </summary>
        public RegistryKey OpenedKey
        {
            get
            {
                return this._Opened;
            }
        }

        public int ErrorCode
        {
            get
            {
                return this._ErrorCode;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return this._ErrorMesssage;
            }
        }
    }
}

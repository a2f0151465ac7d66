namespace Ellavan.Registry
{
    using System;

    /// <summary> User defined permissions for operations with key from Windows API</summary>
    [Flags]
    public enum REGSAM
    {
        /// <summary> Combines the STANDARD_RIGHTS_READ, KEY_QUERY_VALUE, KEY_ENUMERATE_SUB_KEYS, and KEY_NOTIFY values. </summary>
        KEY_READ = 0x20019,

        /// <summary>
        /// Combines the STANDARD_RIGHTS_WRITE, KEY_SET_VALUE, and KEY_CREATE_SUB_KEY access rights.
        /// </summary>
        KEY_WRITE = 0x20006,

        /// <summary>
        /// Combines the STANDARD_RIGHTS_EXECUTE and KEY_READ access rights.
        /// </summary>
        KEY_EXECUTE = 0x20019,

        /// <summary> Required to symbolically link a registry key to another key. </summary>
        KEY_CREATE_LINK = 0x0020,

        /// <summary> Required to create subkeys of a registry key. </summary>
        KEY_CREATE_SUB_KEY = 0x0004,

        /// <summary>
        /// Required to enumerate the subkeys of a registry key.
        /// </summary>
        KEY_ENUMERATE_SUB_KEYS = 0x0008,

        /// <summary>
        /// Required to query the values of a registry key.
        /// </summary>
        KEY_QUERY_VALUE = 0x0001,

        /// <summary> Required to notify the calling process about changes to a key. </summary>
        KEY_NOTIFY = 0x0010,

        /// <summary> Required to set the values of a registry key.</summary>
        KEY_SET_VALUE = 0x0002,

        /// <summary> Indicates that an application on 64-bit Windows should operate on the 32-bit registry view.
        /// This flag is ignored by 32-bit Windows.
        /// </summary>
        KEY_WOW64_32KEY = 0x0200,

        /// <summary> Indicates that an application on 64-bit Windows should operate on the 64-bit registry view.
        /// This flag is ignored by 32-bit Windows.
        /// </summary>
        KEY_WOW64_64KEY = 0x0100,

        /// <summary>
        /// Combines the STANDARD_RIGHTS_REQUIRED, KEY_QUERY_VALUE, KEY_SET_VALUE, KEY_CREATE_SUB_KEY, KEY_ENUMERATE_SUB_KEYS, KEY_NOTIFY, and KEY_CREATE_LINK access rights.
        /// </summary>
        KEY_ALL_ACCESS = 0xf003f,
        
        /// <summary> Required to delete the object. </summary>
        DELETE = 0x00010000,
        
        /// <summary>
        /// Required to read information in the security descriptor for an object, without including the information in the systemSecurity access control list (SACL).
        /// </summary>
        READ_CONTROL = 0x00020000,

        /// <summary>
        /// Required to modify the discretionary access control list (DACL) in the security descriptor for an object.
        /// </summary>
        WRITE_DAC = 0x00040000,

        /// <summary> Required to change the owner in the security descriptor for an object.</summary>
        WRITE_OWNER = 0x00080000,

        /// <summary>
        /// The right to use the object for synchronization.
        /// </summary>
        SYNCHRONIZE = 0x00100000,

        /// <summary> Required to get or set the systemSecurity access control list (SACL) in the security descriptor for an object.</summary>
        ACCESS_SYSTEM_SECURITY = 0x01000000,

        /// <summary> Maximum allowed rites. As for API doc can't be mixed!</summary>
        MAXIMUM_ALLOWED = 0x02000000,
    }
}

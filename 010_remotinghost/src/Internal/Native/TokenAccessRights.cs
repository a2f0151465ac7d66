using System;

namespace remotinghost.Internal.Native
{
    //https://msdn.microsoft.com/en-us/library/windows/desktop/aa374905(v=vs.85).aspx
    [Flags]
    internal enum TokenAccessRights : int
    {
        TOKEN_ASSIGN_PRIMARY = 0x00000001,  // Required to attach a primary token to a process. The SE_ASSIGNPRIMARYTOKEN_NAME privilege is also needed
        TOKEN_DUPLICATE = 0x00000002,       // Required to duplicate an access token.
        TOKEN_IMPERSONATE = 0x00000004,     // Required to attach an impersonation access token to a process.
        TOKEN_QUERY = 0x00000008,           // Required to query an access token.
        TOKEN_QUERY_SOURCE = 0x00000010,    // Required to query the source of an access token.
        TOKEN_ADJUST_PRIVILEGES = 0x00000020, // Required to enable or disable the privileges in an access token
        TOKEN_ADJUST_GROUPS = 0x00000040,   // Required to adjust the attributes of the groups in an access token
        TOKEN_ADJUST_DEFAULT = 0x00000080,  // Required to change the default owner, primary group, or DACL of an access token. 
        TOKEN_ADJUST_SESSIONID = 0x00000100, // Required to adjust the session ID of an access token. The SE_TCB_NAME privilege is required.
    }
}

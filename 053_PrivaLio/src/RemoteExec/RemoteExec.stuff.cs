/*
 * Enums for where a file is placed and for numeric service operation results.
 */
using System.Management;

namespace PrivaLio.RemoteExec
{
    public enum FileLocation
    {
        OnLocalMachine,
        OnTargetMachine
    }

    /// <summary>
    /// The unsigned backing lets raw result numbers cast straight to this enum; unlisted numbers
    /// still cast but match no name.
    /// </summary>
    public enum ServiceReturnCode : uint
    {
        Success = 0,
        AccessDenied = 2,
        InsufficientPrivilege = 3,
        UnknownFailure = 8,
        PathNotFound = 9,
        InvalidParameter = 21
    }
}

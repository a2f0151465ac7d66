using System;

/// <summary>
/// Access rights asked of the Service Control Manager and of a service (Win32 values; a service's
/// SERVICE_QUERY_CONFIG shares its value with SC_MANAGER_CONNECT).
/// </summary>
[Flags]
internal enum AccessRights
{
    SC_MANAGER_CONNECT = 0x1,
    SERVICE_QUERY_CONFIG = 0x1,
    SC_MANAGER_ENUMERATE_SERVICE = 0x4
}

/// <summary>
/// Service types to enumerate (Win32 values).
/// </summary>
[Flags]
internal enum ServiceType
{
    SERVICE_WIN32 = 0x30
}

/// <summary>
/// Service states to enumerate (Win32 values).
/// </summary>
[Flags]
internal enum ServiceStateFilter
{
    SERVICE_ACTIVE = 0x1,
    SERVICE_INACTIVE = 0x2
}

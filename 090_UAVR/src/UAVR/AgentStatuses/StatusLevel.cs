/*
 * A flags enum, so levels combine bitwise; for example, Error | Warning is 6.
 */
namespace UAVR.AgentStatuses;

using System;

[Serializable]
[Flags]
public enum StatusLevel
{
    Undef = 0,
    Success = 1,
    Error = 2,
    Warning = 4,
    Critical = 8
}

/*
 * Outcomes of connecting to the server; Undefined is the zero default.
 */
namespace UAVR.Common;

public enum ServerConnectionResultEnum
{
    Undefined,
    AgentInfoNotFound,
    Success,
    AuthenticationFailed,
    RemoteConnectionFailed,
}

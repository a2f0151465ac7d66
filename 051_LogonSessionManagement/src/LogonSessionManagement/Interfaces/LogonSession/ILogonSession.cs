/*
 * Declares a read-only logon session: IDs, computer, optional start and end times, source, user
 * and logon details, and state.
 */
using LogonSessionManagement.Interfaces.Events;

using System;

namespace LogonSessionManagement.Interfaces.LogonSession
{
    public interface IUserLogonSession
    {
        long ID { get; }

        long LogonEventID { get; }

        string Computer { get; }

        DateTime? SessionEndDate { get; }

        DateTime? SessionStartDate { get; }

        NetworkSourceInfo From { get; }

        LogonUserInfo UserInfo { get; }

        LogonInfo LogonInfo { get; }

        SessionType SessionState { get; }
    }

    /// <summary>
    /// Undefined is the zero default, so a session whose state is never set reads as Undefined.
    /// </summary>
    public enum SessionType
    {
        Undefined,
        Pending,
        Completed,
        All
    }
}

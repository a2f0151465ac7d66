/*
 * Enums for the Isilon platform API: authentication kind, pass or fail status, HTTP or HTTPS
 * transport, and the audit event bits a zone can record. ZoneAuditEvent gives each file or
 * directory event its own bit and adds grouped members built by OR, so a mask can name a whole
 * category or a single case.
 */
using System;


namespace FSCRLib.Isilon.PlatformApi
{
    #region IsiAuthType

    public enum IsiAuthType
    {
        Basic = 0,
        Session = 1,
    }

    #endregion

    #region IsiResultStatus

    public enum IsiResultStatus
    {
        Failed = 0,
        Passed = 1
    }


    #endregion

    #region IsiTransportType

    public enum IsiTransportType
    {
        Http = 0,
        Https = 1,
    }

    #endregion

    #region IsiZoneAuditEvent

    /// <summary>
    /// Every leaf member is a distinct single bit, so tests use AND: (mask &amp; close) != 0 is
    /// true for close_file_modified, close_file_unmodified or close_directory. Groups refer to
    /// members declared after them, which the compiler resolves.
    /// </summary>
    [Flags]
    internal enum ZoneAuditEvent : uint
    {
        /// <summary>
        /// open_file is 0x2000 | 0x4000 | 0x8000 = 0xE000, and adding open_directory (0x1000) makes
        /// open 0xF000.
        /// </summary>
        open = (open_file | open_directory),
        open_file = (open_file_noaccess | open_file_read | open_file_write),
        open_file_noaccess = 0x00002000,
        open_file_read = 0x00004000,
        open_file_write = 0x00008000,
        open_directory = 0x00001000,

        /// <summary>
        /// The other groups follow the same rule: close is 0x7, create 0x18, delete 0x60, rename
        /// 0x60000, get_security 0x180 and set_security 0x180000.
        /// </summary>
        close = (close_file | close_directory),
        close_file = (close_file_modified | close_file_unmodified),
        close_file_modified = 0x00000002,
        close_file_unmodified = 0x00000004,
        close_directory = 0x00000001,

        create = (create_file | create_directory),
        create_file = 0x00000010,
        create_directory = 0x00000008,

        delete = (delete_file | delete_directory),
        delete_file = 0x00000040,
        delete_directory = 0x00000020,

        rename = (rename_file | rename_directory),
        rename_file = 0x00040000,
        rename_directory = 0x00020000,

        /// <summary>
        /// read and write have the same values as read_file and write_file, so ToString on either
        /// value may return either name.
        /// </summary>
        read = read_file,
        read_file = 0x00010000,

        write = write_file,
        write_file = 0x00400000,

        get_security = (get_security_file | get_security_directory),
        get_security_file = 0x00000100,
        get_security_directory = 0x00000080,

        set_security = (set_security_file | set_security_directory),
        set_security_file = 0x00100000,
        set_security_directory = 0x00080000,

        tree_connect = 0x00200000,

        logon = 0x00000800,

        logoff = 0x00000400,
    }

    #endregion
}

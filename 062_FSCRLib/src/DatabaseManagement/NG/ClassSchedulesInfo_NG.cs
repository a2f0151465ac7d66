/*
 * Two enums classify recorded file-system activity: ChangeType names each operation and its failed
 * variant, with codes from 101 up for combined outcomes, and EventType marks success or failure.
 */
using System;
using FSCRLib.TaskInfo;
using FSCRLib.Isilon.PlatformApi;


namespace FSCRLib.DatabaseManagement.NG
{
    /// <summary>
    /// Every member has an explicit number, so stored values keep their meaning; no member uses 11,
    /// so a cast of 11 gives an unnamed value that prints as "11".
    /// </summary>
    [Serializable]
    public enum ChangeType
    {
        None = 0,
        Add = 1,
        Remove = 2,
        Modify = 3,
        AddFailed = 4,
        RemoveFailed = 5,
        ModifyFailed = 6,
        Read = 7,
        ReadFailed = 8,
        Rename = 9,
        Move = 10,
        RenameFailed = 12,
        MoveFailed = 13,
        ControlAccess = 101,
        AddedAndRemoved = 102,
        ModifiedAndRevertedBack = 103
    }

    public enum EventType
    {
        None = 0,
        Success = 1,
        Failure = 2
    }
}

/*
 * Serializable enums for the kinds of recorded change, with failed variants, and for how a report
 * phrases a change.
 */
using System;

namespace Ellavan.SQLA.Library.Common
{
    [Serializable]
    public enum ChangeType
    {
        /// <summary>
        /// Values are explicit and not contiguous (12, 13, then 101 to 103), so code must not
        /// assume a 0..N range.
        /// </summary>
        ctNone = 0,
        ctAdd = 1,
        ctRemove = 2,
        ctModify = 3,
        ctAddFailed = 4,
        ctRemoveFailed = 5,
        ctModifyFailed = 6,
        ctRead = 7,
        ctReadFailed = 8,
        ctRename = 9,
        ctMove = 10,
        ctRenameFailed = 12,
        ctMoveFailed = 13,
        ctControlAccess = 101,
        ctAddedAndRemoved = 102,
        ctModifiedAndRevertedBack = 103
    }

    [Serializable]
    public enum ReportChangeType
    {
        Default = 0,
        SetTo = 1,
        Is = 2,
    }


}

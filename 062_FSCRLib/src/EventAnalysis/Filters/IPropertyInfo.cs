/*
 * Declares one internal yes-or-no check, IsMulti, made on an FsDetail.
 */
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis.Filters
{
    interface IPropertyInfo
    {
        bool IsMulti(FsDetail p0);
    }
}

/*
 * Treats a detail as multi-valued only when the base rule agrees and both old and new values are
 * non-null.
 */
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis.Filters
{
    internal class EventBasedPropertyInfo : WellKnownPropertyInfo
    {
        public override bool IsMulti(FsDetail detail)
        {
            return base.IsMulti(detail)
                && detail.OldVal != null
                && detail.NewVal != null;
        }
    }
}

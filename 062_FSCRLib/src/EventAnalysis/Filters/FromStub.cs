/*
 * Adjusts the workstation of each who entry of an event before the event moves on. When
 * workstation auditing is off the workstation is set to null, and when it is on a null or empty
 * one is set to the configured stub string. One FilterCoreImpl is built in the constructor, and
 * every CreateFilterCore call returns that same instance.
 */
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.EventAnalysis.Filters
{
    public class FromStub : AlteringFilter<FsEvent>
    {
        private readonly FilterCoreImpl filter;

        public FromStub(bool auditWorkstation, string stubString)
        {
            filter = new FilterCoreImpl(auditWorkstation, stubString);
        }

        protected override IFilterCore CreateFilterCore()
        {
            return filter;
        }

        #region Nested type: FilterCoreImpl

        private sealed class FilterCoreImpl : IFilterCore
        {
            private readonly bool auditWorkstation;
            private readonly string stubString;

            public FilterCoreImpl(bool b, string e)
            {
                auditWorkstation = b;
                stubString = e;
            }

            #region IFilterCore Members
            /// <summary>
            /// Returns the event it was given rather than a clone.
            /// </summary>
            private FsEvent FixWorkstation(FsEvent originalEvent)
            {
                var eventCopy = originalEvent;

                foreach (var d in originalEvent.WhoData)
                {
                    var data = d;

                    if (!auditWorkstation)
                    {
                        data.Workstation = null;
                        continue;
                    }
                    if (string.IsNullOrEmpty(data.Workstation))
                    {
                        data.Workstation = stubString;
                    }
                }

                return eventCopy;
            }

            /// <summary>
            /// e is replaced with FixWorkstation's result, which is the same event, and true is
            /// returned whenever that result is non-null.
            /// </summary>
            public bool Mangle(ref FsEvent e)
            {
                var clonedEvent = FixWorkstation(e);
                if (clonedEvent != null)
                {
                    e = clonedEvent;
                    return true;
                }

                return false;
            } 
            #endregion
        }

        #endregion
    }
}

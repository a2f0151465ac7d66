using System;
using SCMLib.Streams.Util.Filters;
using SCMLib.TaskInfo.Version3;
using SCMLib.EventAnalysis.Rules;
using SCMLib.WMIObjects;

namespace SCMLib.EventAnalysis.Filters
{
    /// <summary>
    /// Represents second audit filtering, which filters events not from DynamicInsertion by following rules
    /// </summary>
    public class AuditFilter2 : SimpleFilter<ExtChange>
    {
        /// <summary>
        /// Initializes a new instance of AuditFilter2.
        /// </summary>
        /// <param name="validCategories">Categories to audit changes for.  Other categories will cause change to be skipped as if they are already audited.</param>
        public AuditFilter2(SCMLib.TaskInfo.Version3.AuditType validCategories)
        {
            // The same FilterImpl serves both the public Filter call and the pipeline core, so
            // both apply identical rules.
            this.filter = new FilterImpl(validCategories);
        }

        public bool Filter(ExtChange t)
        {
            return this.filter.Filter(t);
        }

        protected override IFilterCore CreateFilterCore()
        {
            return this.filter;
        }
        
        FilterImpl filter;

        sealed class FilterImpl : IFilterCore
        {
            private SCMLib.TaskInfo.Version3.AuditType validCategories;

            public FilterImpl(SCMLib.TaskInfo.Version3.AuditType audType)
            {
                this.validCategories = audType;
            }

            public bool Filter(ExtChange e)
            {
                if (e == null)
                    throw new ArgumentNullException("e");

                // When the change has a rule with flags, the category must appear in all three
                // masks; for example, if audited is 0b011, e.Audit is 0b110 and the rule is 0b010,
                // the result is 0b010, so the change passes.
                if (e.Rule != null && e.Rule.flags != null)
                    return (validCategories & e.Audit & e.Rule.flags) != 0;
                else
                    return (validCategories & e.Audit) != 0;
            }
        }
    }
}

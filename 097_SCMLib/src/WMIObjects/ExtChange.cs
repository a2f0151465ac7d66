/*
 * Wraps a change event together with the rule, audit context and arbitrary payload that travel
 * with it, and can be copied shallowly.
 */
using System;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Rules;
using SCMLib.TaskInfo.Version3;

namespace SCMLib.WMIObjects
{
	[Serializable]
	[System.Diagnostics.DebuggerDisplay("ExtChange {Change.DebuggerDisplay}")]
    public class ExtChange : ICloneable
    {
        public ExtChange()
        {
        }

        /// <summary>
        /// Builds a fresh event and adds the given detail to its detail list.
        /// </summary>
        public ExtChange(IScDetail sccd)
        {
            this.Change = new SCMLib.DatabaseManagement.ScEvent();
            this.Change.Details.Add(sccd);
        }


        private ScEvent change;
        public ScEvent Change
        {
            get { return change; }
            set { change = value; }
        }

        private Rule rule;
        public Rule Rule
        {
            get { return rule; }
            set { rule = value; }
        }

        /// <summary>
        /// Initialized here so Audit is non-null on a new instance unless a caller assigns null.
        /// </summary>
        private AuditType audit = new AuditType();
        /// <summary>
        /// The configuration context that was running when the change took place
        /// </summary>
        public AuditType Audit
        {
            get { return audit; }
            set { audit = value; }
        }

        private object payload;
        public object Payload
        {
            get { return payload; }
            set { payload = value; }
        }

        /// <summary>
        /// MemberwiseClone copies only references: the clone shares the same Change event, Rule,
        /// Audit and Payload objects, so editing a detail list through one is seen through the
        /// other.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}

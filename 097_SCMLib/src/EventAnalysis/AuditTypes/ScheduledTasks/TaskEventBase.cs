/*
 * Reads the task name, caller and user context of a task audit record from its parsed fields,
 * using the key names a subclass supplies. The constructor fills all four values. SetLine re-reads
 * only the task name and the user context after the base class takes in a new line.
 */
using System;
using SCMLib.EventAnalysis.Events;

namespace SCMLib.EventAnalysis.AuditTypes.ScheduledTasks
{
    abstract class TaskEventBase : ParsedEventBase
    {
        protected TaskEventBase(ParsedEventBase peb)
            : base(peb)
        {
            InitUser();
            InitDomain();
            InitTaskName();
            InitUserContext();
        }

        protected string TaskNameKey;
        protected string CallerUserKey;
        protected string CallerDomainKey;
        protected string CallerUserContextKey;

		public string TaskName { get; set; }
        public string UserContext { get; set; }

        public override void SetLine(string line)
        {
            base.SetLine(line);
            InitTaskName();
            InitUserContext();
        }

		protected override void InitDomain()
		{
			base.InitDomain();
			
            // A domain that the base class already found takes priority, and the caller-domain
            // field is only a fallback. InitUser below follows the same rule.
            if ( !string.IsNullOrEmpty(this.domain) )
				return;

			if ( !string.IsNullOrEmpty(CallerDomainKey) )
			{
				this.strParts.TryGetValue(CallerDomainKey, out this.domain);
				this.domain = Funcs.UnescapeString(this.domain);
			}
		}

		protected override void InitUser()
		{
			base.InitUser();

			if ( !string.IsNullOrEmpty(this.user) )
				return;

			if ( !string.IsNullOrEmpty(CallerUserKey) )
			{
				this.strParts.TryGetValue(CallerUserKey, out this.user);
				this.user = Funcs.UnescapeString(this.user);
			}
		}

		protected virtual void InitTaskName()
		{
			// With no key set, TaskName keeps its earlier value.
			if ( !String.IsNullOrEmpty(TaskNameKey) )
			{
				strParts.TryGetValue(TaskNameKey, out string s);
                TaskName = Funcs.UnescapeString(s);
            }
		}

		protected virtual void InitUserContext()
		{
            if (!String.IsNullOrEmpty(CallerUserContextKey))
            {
                strParts.TryGetValue(CallerUserContextKey, out var s);
                UserContext = Funcs.UnescapeString(s);
            }
        }
    }
}

/*
 * Gives every Build overload an empty virtual body, so a subclass overrides only the source kinds
 * it handles.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive
{
	public class ActivityRecordNodeDefaultAttributesBuilder : IActivityRecordNodeAttributesBuilder
	{
		/// <summary>
		/// Because every base body is empty, an override can call base.Build safely. Any kind it
		/// does not override is simply ignored.
		/// </summary>
		public virtual void Build(IACNode node, IReadOnlyActivityRecord source)
		{}

        public virtual void Build(IACNode node, IReadOnlyPropertyValue source)
        {}

        public virtual void Build(IACNode node, IReadOnlyPropertyChange source)
        {}

        public virtual void Build(IACNode node, IReadOnlyPropertyMultipleChange source)
        {}

        public virtual void Build(IACNode node, IReadOnlyDynamicPropertyChange source)
        {}

        public virtual void Build(IACNode node, IReadOnlyAttemptPropertyChange source)
        {}

        public virtual void Build(IACNode node, IEnumerable<IReadOnlyNetworkInfo> source)
        {}

        public virtual void Build(IACNode node, IReadOnlyAccount source) 
		{}

        public virtual void Build(IACNode node, IReadOnlyPropertyNameChange source) 
		{}

		public virtual void Build(IACNode node, IReadOnlyPropertyNameValue source) 
		{}

		public virtual void Build(IACNode node, IReadOnlyPropertyErrorCauseMessage source) 
		{}
	}
}

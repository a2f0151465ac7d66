/*
 * Filters and converts a stream of parsed events into audit-policy changes. Analyze wraps a
 * downstream output in a sink; each written event that is a ParsedEventBase and passes
 * AuditPolicyEvent's validator is analyzed, converted, tagged as an audit-policy change and
 * forwarded, while all others are dropped. Flush is passed straight through.
 */
using SCMLib.EventAnalysis.Events;
using SCMLib.EventAnalysis.Filters;
using SCMLib.Streams.Util;
using SCMLib.TaskInfo.Version3;
using SCMLib.WMIObjects;
using EllaVan.Parsers;
namespace SCMLib.EventAnalysis.AuditTypes
{
	internal class AuditPolicy
	{
		private IIdentityTranslator _auditContext;
		private SddlParser _permissionParser;
		public AuditPolicy(IIdentityTranslator context, NameResolver namefor)
		{
			_auditContext = context;
			// With no name resolver, no SDDL parser is made and the sink passes null on to each
			// analyzed event.
			if (namefor != null)
			{
				_permissionParser = new SddlParser(namefor); 
			}

		}
		public IOutputConveyer<_ParsedEventBase> Analyze(IOutputConveyer<ExtChange> output)
		{
			return new AnalyzingSink(output, _auditContext, _permissionParser);
		}

		private sealed class AnalyzingSink : IOutputConveyer<_ParsedEventBase>
		{
			private IIdentityTranslator _auditContext;
			private SddlParser _permissionParser;
			private IOutputConveyer<ExtChange> _output;

			public AnalyzingSink(IOutputConveyer<ExtChange> output, IIdentityTranslator context, SddlParser permissionParser)
			{
				_output = output;
				_auditContext = context;
				_permissionParser = permissionParser;
			}

			public void Flush()
			{
				_output.Flush();
			}

			public void Write(_ParsedEventBase e)
			{
				// Events of any other type return without output.
				ParsedEventBase ev = e as ParsedEventBase;
				if (null == ev)
					return;
				AuditPolicyEvent originEvent;
				if (AuditPolicyEvent.Validator.IsValidEvent(ev.EventId, ev.EventSource))
					originEvent = new AuditPolicyEvent(_auditContext, ev);
				else
					return;
				var analyzedEvent = new AuditPolicyAnalyzedEvent(originEvent, _auditContext, _permissionParser);
				ExtChange change = new ExtChange();
				change.Change = analyzedEvent.ConvertToChange();
				// Marks every forwarded change as coming from the audit-policy report.
				change.Audit = (AuditType)ReportFlags.AuditPolicies;
				_output.Write(change);
			}
		}
	}
}

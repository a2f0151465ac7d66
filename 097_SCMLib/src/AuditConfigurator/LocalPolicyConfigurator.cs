/*
 * Checks that the audit states a caller requires match the effective audit policy read through an
 * injected IAuditPolicyProcessor, and reports any that fail. CheckLocalPolicy reads effective
 * policies for the requested categories and pairs each one with its requested state as a
 * PolicyCheck. It keeps the failing pairs, passes them through the processor's GetPolicySource,
 * and hands the result to the handler before tracing it. An exception anywhere in that path goes
 * to the handler's error callback instead. Writing policies goes to the processor, and display
 * names come from AuditProspector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace SCMLib.AuditConfigurator
{
    /// <summary>
    /// A settable holder for a log's name, type and size that can be serialized.
    /// </summary>
    [Serializable]
    public class LogInfo
    {
        private string logName;
        private LogType logType;
        private ulong size;

        public string LogName
        {
            get { return logName; }
            set { logName = value; }
        }

        public LogType LogType
        {
            get { return logType; }
            set { logType = value; }
        }

        public ulong Size
        {
            get { return size; }
            set { size = value; }
        }
    }

    /// <summary>
    /// One comparison result: the category, the option it requires, the option found in effect, and
    /// an optional domain source that is null unless one is passed in.
    /// </summary>
    public struct PolicyCheck
    {
        public readonly Guid Category;
        public readonly LocalPolicyEditor.AuditEventOption Requried;
        public readonly LocalPolicyEditor.AuditEventOption Effective;
        public readonly string DomainSource;

        public PolicyCheck(Guid category,
            LocalPolicyEditor.AuditEventOption required,
            LocalPolicyEditor.AuditEventOption effective, string source = null)
        {
            Category = category;
            Requried = required;
            Effective = effective;
            DomainSource = source;
        }
    }

    /// <summary>
    /// Points the FlagEnumLocalizer base at the LocalizableAuditEventOption type and the
    /// PolicyState resources.
    /// </summary>
    internal class PolicyStateLocalizer : FlagEnumLocalizer
    {
        public PolicyStateLocalizer()
        {
            LocalizableType = typeof(LocalizableAuditEventOption);
            ResManager = Properties.PolicyResources.PolicyState.ResourceManager;
        }
    }

    internal class VistaPlusAuditPolicyAutoConfigurator : LocalPolicyConfigurator
    {
        /// <summary>
        /// Every policy read, write and source lookup in this class goes through this processor.
        /// </summary>
        readonly IAuditPolicyProcessor processor;

        public VistaPlusAuditPolicyAutoConfigurator(IAuditPolicyProcessor processor) { this.processor = processor; }

        public override string GeneratePolicyName(AuditState state) { return AuditProspector.GeneratePolicyUiName(state); }

        public override void SetLocalPolicy(params AuditState[] states) { processor.SetLocalPolicies(states); }

        public override bool CheckLocalPolicy(ICollection<AuditState> states, Handler errorCallbackDelegate)
        {
            // This is false only when CSV policy is supported and no local policy exists. In that
            // case the filter below keeps every pair, so every requested state is reported as
            // invalid.
            var checkAdvancedPolicies = !processor.SupportCSVPolicy || processor.LocalPolicyExists();
            Tracer.TraceFormatInfo(
                Tracer.Level.Level50,
                "Checking local policy: handler {0}, CSV policy supported: {1}, check advanced policies: {2}",
                new object[]
                {
                    errorCallbackDelegate.GetType().Name,
                    processor.SupportCSVPolicy,
                    processor.SupportCSVPolicy ? checkAdvancedPolicies : false
                });

            bool noErrors = true;
            // An empty collection makes no processor calls and returns true.
            if (states.Any())
                try
                {
                    // Zip pairs results by position, so the processor must return policies in the
                    // order of the requested categories. If one sequence is longer, its extra
                    // items are dropped.
                    var invalidStates = processor.ReadEffectivePolicies(states.Select(s => s.Category)).Zip(
                            states,
                            (policy, state) =>
                            new PolicyCheck(state.Category, state.State, policy.State))
                        .Where(
                            p =>
                                !checkAdvancedPolicies ||
                                !EnumIncludes(p.Effective, p.Requried)
                        ).ToList();

                    if (invalidStates.Count > 0)
                    {
                        noErrors = false;
                        // The handler and the trace both receive what GetPolicySource returns, not
                        // the raw filtered list.
                        invalidStates = processor.GetPolicySource(invalidStates).ToList();
                        errorCallbackDelegate.OnInvalidPolicy(invalidStates);

                        Tracer.TraceFormatInfo(Tracer.Level.Level50, "{0}: invalid audit policy: {1}",
                            new object[]
                            {
                                errorCallbackDelegate.GetType().Name,
                                string.Join(", ",
                                    invalidStates.Select(
                                        s =>
                                            string.Format("{0} is {1}, required: {2}",
                                                GeneratePolicyName(new AuditState(s.Category, s.Requried)),
                                                s.Effective,
                                                s.Requried)))
                            });
                    }
                }
                catch (Exception ex)
                {
                    var names = string.Join(", ", states.Select(s => GeneratePolicyName(new AuditState(s.Category, s.State))));
                    errorCallbackDelegate.OnCheckPolicyError(names, ex);
                }
            return noErrors;
        }

        /// <summary>
        /// Passes when the two options share any flag. For example, required 0b11 with effective
        /// 0b01 gives a nonzero AND, so it passes. A required value of zero never passes.
        /// </summary>
        private bool EnumIncludes(
            LocalPolicyEditor.AuditEventOption value,
            LocalPolicyEditor.AuditEventOption requried) { return (value & requried) != 0; }
    }
}

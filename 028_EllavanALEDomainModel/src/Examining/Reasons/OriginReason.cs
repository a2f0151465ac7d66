/*
 * Describes one suspected source of an account lockout: a description text, the workstation passed
 * to the base, a non-empty list of potential problems, any failed logons from that client, and a
 * severity. The four-argument constructor does the main work. The other two constructors chain to
 * it and then adjust the severity it computed, so the severity field is assigned last in every
 * path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Network;

namespace Ellavan.ALE.DomainModel.Examining.Reasons
{
    public sealed class OriginReason : LockoutReasonBase
    {
        private readonly string _description;
        private readonly IReadOnlyCollection<FailedLogonEvent> _events;
        private readonly IReadOnlyCollection<PotentialProblem> _issues;
        private readonly ProblemSeverity _severity;

        public OriginReason(string origin, Computer workstation, IEnumerable<PotentialProblem> issues, IEnumerable<FailedLogonEvent> clientFailedLogons, bool hasFailedLogons)
            : this(origin, workstation, issues, clientFailedLogons)
        {
            // Lowers the severity only when failed logons exist but none came from this client and
            // the computed severity was Medium. Every other case keeps the value from GetServity.
            if (hasFailedLogons && !Events.Any() && Severity == ProblemSeverity.Medium)
            {
                _severity = ProblemSeverity.Low;
            }
        }

        public OriginReason(string origin, Computer workstation, IEnumerable<PotentialProblem> issues, ProblemSeverity severity)
            : this(origin, workstation, issues, new List<FailedLogonEvent>())
        {
            // Overwrites the severity that the chained constructor computed from the issues alone,
            // since it was given an empty event list.
            _severity = severity;
        }

        public OriginReason(string origin, Computer workstation, IEnumerable<PotentialProblem> issues, IEnumerable<FailedLogonEvent> clientFailedLogons)
            : base(workstation)
        {
            _issues = issues.ToList();
            // The empty check runs after _issues is set, and it guarantees that the Min in
            // GetServity always has a value.
            if (!Issues.Any())
            {
                throw new ArgumentException(@"Empty issues collection");
            }

            _description = origin;
            _events = clientFailedLogons.ToList();
            _severity = GetServity();
        }

        public static readonly IReadOnlyCollection<OriginReason> None = new OriginReason[0];

        public override string Description => _description;

        public IReadOnlyCollection<FailedLogonEvent> Events => _events;

        public IReadOnlyCollection<PotentialProblem> Issues => _issues;

        public ProblemSeverity Severity => _severity;

        private ProblemSeverity GetServity()
        {
            // Any failed logon from the client gives High. Otherwise the issue severity with the
            // lowest numeric enum value is used.
            if (Events.Any())
            {
                return ProblemSeverity.High;
            }

            return (ProblemSeverity)Issues.Select(p => (int)p.Severity).Min();
        }
    }
}

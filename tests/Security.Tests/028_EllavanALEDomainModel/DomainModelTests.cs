using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Xunit;

namespace Security.Tests.AleDomainModel
{
    public class AccountEventTests
    {
        private static readonly Computer Dc = new Computer("dc1.corp.example");

        private static EventLogItem Item(int id) =>
            new EventLogItem { Id = id, TimeCreated = new DateTime(2026, 3, 5, 12, 0, 0, DateTimeKind.Utc), TargetUserName = "john" };

        [Fact]
        public void EventsAreBuiltFromLogItemsOfTheirOwnId()
        {
            var lockout = new LockoutEvent(Dc, "S-1-5-21-1", Item(4740));
            var failed = new FailedLogonEvent(Dc, Item(4625), "CORP", @"C:\app.exe", CommonErrorCode.AuthenticationInfoIncorrect, CommonErrorCode.UserPasswordIsWrong, LogonType.Interactive);
            var kerberos = new KerberosAuthenticationFailedEvent(Dc, "S-1-5-21-1", Item(4771), KerberosErrorCode.PreauthenticationFailed);
            var ntlm = new NTLMValidationCredentialsEvent(Dc, Item(4776), CommonErrorCode.UserCurrentlyLockedOut);

            Assert.Equal(4740, lockout.Id);
            Assert.Same(Dc, lockout.SourceEvent);
            Assert.Contains("05 Mar 2026", lockout.Description);
            // The substatus names the failure more exactly than the status, so its text is used.
            Assert.Equal("Failed logon: The password is wrong (05 Mar 2026)", failed.Description);
            Assert.Contains("Kerberos", kerberos.Description);
            Assert.Equal("The account is locked out", ntlm.Description);
        }

        [Fact]
        public void AnItemWithAnotherIdIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new LockoutEvent(Dc, "S-1-5-21-1", Item(4625)));
            Assert.Throws<ArgumentException>(() => new FailedLogonEvent(Dc, Item(4740), "CORP", "", CommonErrorCode.UserPasswordIsWrong, CommonErrorCode.UserPasswordIsWrong, LogonType.Service));
            Assert.Throws<ArgumentException>(() => new KerberosAuthenticationFailedEvent(Dc, "S-1-5-21-1", Item(4776), KerberosErrorCode.ClientCredentialsRevoked));
            Assert.Throws<ArgumentException>(() => new NTLMValidationCredentialsEvent(Dc, Item(4771), CommonErrorCode.UserPasswordIsWrong));
        }

        [Fact]
        public void AnUnknownSubstatusFallsBackToTheStatusText()
        {
            var failed = new FailedLogonEvent(Dc, Item(4625), "CORP", "", CommonErrorCode.UserAccountHasExpired, (CommonErrorCode)0xC0000001, LogonType.Unlock);

            Assert.StartsWith("Failed logon: The account has expired", failed.Description);
        }
    }

    public class ExaminingResultTests
    {
        private static readonly Computer Workstation = new Computer(IPAddress.Parse("10.0.0.5"));

        private static FailedLogonEvent Failure() =>
            new FailedLogonEvent(Workstation, new EventLogItem { Id = 4625 }, "CORP", "", CommonErrorCode.UserPasswordIsWrong, CommonErrorCode.UserPasswordIsWrong, LogonType.Service);

        [Fact]
        public void ReasonsAddedFromManyThreadsAreAllKept()
        {
            var result = new LockoutExaminingResult();

            Parallel.For(0, 200, i => result.AddReason(new FailedExaminationReason("unreachable " + i, Workstation, Enumerable.Empty<AccountEvent>())));
            result.SkipComputer(Workstation);

            Assert.Equal(200, result.Reasons.Select(r => r.Description).Distinct().Count());
            Assert.Same(Workstation, result.SkippedComputers.Single());
        }

        [Fact]
        public void OriginSeverityIsHighWithEventsElseTheMostSevereIssue()
        {
            var issues = new[] { new PotentialProblem("stopped service", ProblemSeverity.Mild), new PotentialProblem("running service", ProblemSeverity.Information) };

            Assert.Equal(ProblemSeverity.High, new OriginReason("services", Workstation, issues, new[] { Failure() }).Severity);
            Assert.Equal(ProblemSeverity.Medium, new OriginReason("services", Workstation, issues, new FailedLogonEvent[0]).Severity);
            // Failed logons seen elsewhere but none from this client lower a medium origin.
            Assert.Equal(ProblemSeverity.Low, new OriginReason("services", Workstation, issues, new FailedLogonEvent[0], true).Severity);
            Assert.Throws<ArgumentException>(() => new OriginReason("services", Workstation, new PotentialProblem[0], new FailedLogonEvent[0]));
        }
    }
}

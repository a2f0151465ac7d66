using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Services.API.TerminalServicing;
using Xunit;

namespace Security.Tests.AleServicesApi
{
    public class QueryTests
    {
        // A WMI query as the services build one: the text goes to the host, here it is kept.
        private sealed class RecordingQuery : StringBasedQuery<TerminalSession>
        {
            public RecordingQuery(Func<Criteria, Criteria> mapper) : base(mapper, new SqlQueryBuilder("Win32_LogonSession")) { }

            public string Text { get; private set; }

            public override IEnumerable<TerminalSession> Execute(string queryString)
            {
                Text = queryString;
                return new TerminalSession[0];
            }
        }

        // The WQL keywords and operators are hidden strings: each stands here as its id.
        private const string Select = "152088736", Where = "152088715", Open = "152088725", Space = "152089453", Close = "152089445", Quote = "152089036";
        private const string EqualsOp = "152088811", MoreOp = "152088589";

        private static string Term(string field, string op, string value) => Open + field + Space + op + Space + value + Close;

        private static string Quoted(string value) => Quote + value + Quote;

        [Fact]
        public void CriteriaWithSetsAndLambdasBecomeTheWqlText()
        {
            var query = new RecordingQuery(c => c.Field == "UserName" ? new Criteria("User", c.Value, c.Operator) : c);

            query.Clause
                .And(x => x.UserName == "john")
                .AndSet(s => s.Or(Criteria.Equals("DomainName", "CORP")).Or(x => x.DomainName == "corp.example"))
                .And(x => x.SessionID > 2);
            query.Execute().ToList();

            var and = Space + "and" + Space;
            var or = Space + "or" + Space;
            Assert.Equal(
                Select + "Win32_LogonSession" + Where + Term("User", EqualsOp, Quoted("john"))
                + and + "(" + Term("DomainName", EqualsOp, Quoted("CORP")) + or + Term("DomainName", EqualsOp, Quoted("corp.example")) + ")"
                + and + Term("SessionID", MoreOp, "2"),
                query.Text);
        }

        [Fact]
        public void QuotesAndBackslashesInValuesAreEscaped()
        {
            // Dates go through System.Management's DMTF converter, which Mono does not implement.
            var query = new RecordingQuery(c => c);

            query.Clause.And(Criteria.Equals("Name", @"it's C:\x"));
            query.Execute().ToList();

            Assert.EndsWith(Term("Name", EqualsOp, Quoted(@"it\'s C:\\x")), query.Text);
        }

        [Fact]
        public void ExpressionCriteriaChecksItemsInMemory()
        {
            var query = new RecordingQuery(c => c);
            query.Clause.And(x => x.UserName == "john" && x.SessionID > 1);
            var criteria = query.Clause.CriteriaList.OfType<ExpressionCriteria>().Single();

            Assert.True(criteria.CheckItem(new TerminalSession { UserName = "john", SessionID = 2 }));
            Assert.False(criteria.CheckItem(new TerminalSession { UserName = "john", SessionID = 1 }));
            Assert.False(criteria.CheckItem(new TerminalSession { UserName = "mary", SessionID = 5 }));
        }

        [Fact]
        public void ACompositionNeedsAnOperatorBetweenCriteriaAndNoneFirst()
        {
            var clause = new RecordingQuery(c => c).Clause;

            Assert.Throws<BuildQueryException>(() => clause.AddCriteria(LogicalOperator.And));
            clause.AddCriteria(Criteria.Equals("Name", "a"));
            Assert.Throws<BuildQueryException>(() => clause.AddCriteria(Criteria.Equals("Name", "b")));
            clause.AddCriteria(LogicalOperator.Or);
            // A following And replaces the dangling Or.
            clause.AddCriteria(LogicalOperator.And);
            Assert.Same(LogicalOperator.And, clause.CriteriaList.Last());
        }
    }
}

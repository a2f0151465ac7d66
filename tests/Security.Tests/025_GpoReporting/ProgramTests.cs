using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using GpoReporting;
using GPReportingLib;
using GPReportingLib.CommandLine;
using Xunit;

namespace Security.Tests.GpoReporting
{
    public class ProgramTests
    {
        sealed class Lines : TraceListener
        {
            public readonly List<string> All = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message) { lock (All) All.Add(message); }
        }

        // Hands each factory the program's provider makes back to the test; its reports and
        // backups are only noted, so nothing reaches GPMC.
        sealed class Recorder : IGroupPolicyReportFactoryCreator, IGroupPolicyReportFactory
        {
            readonly ReportFactoryProvider provider = new ReportFactoryProvider(new GroupPolicyReportGenerator(Guid.NewGuid()));
            public IGroupPolicyReportFactory Created;
            public string Action;
            public PolicyIdCmdArgumentContainer Policies;

            public IGroupPolicyReportFactory CreateFactory(string domain) => Keep(provider.CreateFactory(domain));
            public IGroupPolicyReportFactory CreateFactory(string domain, DCMode mode) => Keep(provider.CreateFactory(domain, mode));
            public IGroupPolicyReportFactory CreateFactory(string domain, string dcName) => Keep(provider.CreateFactory(domain, dcName));

            IGroupPolicyReportFactory Keep(IGroupPolicyReportFactory factory)
            {
                Created = factory;
                return this;
            }

            public IEnumerable<GroupPolicyResult> GenerateHtmlReport(PolicyIdCmdArgumentContainer policies, string dir) => Note("report " + dir, policies);
            public IEnumerable<GroupPolicyResult> CreateGpoBackup(PolicyIdCmdArgumentContainer policies, string dir) => Note("backup " + dir, policies);

            IEnumerable<GroupPolicyResult> Note(string action, PolicyIdCmdArgumentContainer policies)
            {
                Action = action;
                Policies = policies;
                return new GroupPolicyResult[0];
            }

            public object Field(string name) => typeof(GroupPolicyReportFactory).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Created);
        }

        static int Main(params string[] args)
        {
            MethodInfo main = typeof(ReportFactoryProvider).Assembly.GetType("Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            return (int)main.Invoke(null, new object[] { args });
        }

        [Fact]
        public void RefusedOrMissingSwitchesExitOneWithTheErrorTraced()
        {
            var lines = new Lines();
            Trace.Listeners.Add(lines);
            try
            {
                Assert.Equal(1, Main());
                Assert.Equal(1, Main("--domain", "corp.test", "--colour", "red"));
                Assert.Equal(1, Main("--domain", "corp.test", "--report", "out", "--backup", "out"));
                Assert.Equal(1, Main("--domain", "corp.test", "--dc-mode", "Nearest", "--report", "out"));
                Assert.Equal(1, Main("--domain", "corp.test", "--report"));
            }
            finally
            {
                Trace.Listeners.Remove(lines);
            }

            string[] errors = lines.All.Where(l => l.Contains("Unsuccessfull completion: System.ArgumentException")).ToArray();
            Assert.Contains(errors, l => l.Contains("Missing --domain."));
            Assert.Contains(errors, l => l.Contains("--colour"));
            Assert.Contains(errors, l => l.Contains("Give one of --report or --backup."));
            Assert.Contains(errors, l => l.Contains("Unknown --dc-mode Nearest."));
            Assert.Contains(errors, l => l.Contains("No value after --report."));
        }

        [Fact]
        public void GoodSwitchesReachTheProviderWithTheirDomainAndDcChoice()
        {
            Guid policy = Guid.NewGuid();
            var pdc = new Recorder();
            CommandLineArgumentsProcessor.ProcessArguments(new[] { "--domain", "corp.test:Baseline", "--dc-mode", "pdc", "--report", "/tmp/r", "--policy", policy.ToString() }, pdc);
            var named = new Recorder();
            CommandLineArgumentsProcessor.ProcessArguments(new[] { "--backup", "/tmp/b", "--dc", "dc2.corp.test", "--domain", "corp.test" }, named);
            var any = new Recorder();
            CommandLineArgumentsProcessor.ProcessArguments(new[] { "--domain", "corp.test", "--report", "/tmp/r" }, any);

            Assert.Equal("corp.test", pdc.Field("m_strDomain"));
            Assert.Equal("Baseline", pdc.Field("m_strDCRole"));
            Assert.Equal(DCMode.PDC, pdc.Field("m_enumDCRole"));
            Assert.Equal("report /tmp/r", pdc.Action);
            Assert.Equal(PolicyIdCmdActionType.Include, pdc.Policies.CmdTypeArgument);
            Assert.Equal(new[] { policy }, pdc.Policies.PolicyIdList);

            Assert.Equal("dc2.corp.test", named.Field("m_strDC"));
            Assert.Equal(DCMode.AnyDC, named.Field("m_enumDCRole"));
            Assert.Equal(string.Empty, named.Field("m_strDCRole"));
            Assert.Equal("backup /tmp/b", named.Action);
            Assert.Equal(PolicyIdCmdActionType.Exclude, named.Policies.CmdTypeArgument);

            Assert.Equal(DCMode.AnyDC, any.Field("m_enumDCRole"));
            Assert.Equal(string.Empty, any.Field("m_strDC"));
        }
    }
}

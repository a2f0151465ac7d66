using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GPMGMTLib;
using GpoReporting;
using GPReportingLib;
using GPReportingLib.CommandLine;
using Xunit;

namespace Security.Tests.GpoReporting
{
    /// <summary>
    /// GPMC can't be had here (creating GPM stops at CoCreateInstance), so the factory is handed a
    /// domain of test policies in its place, where it would have opened GPMC's.
    /// </summary>
    public class GroupPolicyReportFactoryTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "gpo-" + Guid.NewGuid().ToString("N"));

        public GroupPolicyReportFactoryTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose() => Directory.Delete(dir, true);

        sealed class Policy : GPMGPO
        {
            public string ID { get; set; }
            public string DisplayName { get; set; }
            public string[] BackupMessages = new string[0];

            public GPMResult Backup(string bstrBackupDir, string bstrComment, ref object pvarGPMProgress, out object pvarGPMCancel)
            {
                File.WriteAllText(Path.Combine(bstrBackupDir, "Backup.xml"), ID);
                pvarGPMCancel = null;
                return new Result { Status = new Messages(BackupMessages) };
            }

            public GPMResult GenerateReportToFile(GPMReportType gpmReportType, string bstrTargetFilePath) => throw new NotSupportedException();
        }

        sealed class Result : GPMResult
        {
            public GPMStatusMsgCollection Status { get; set; }
            public void OverallStatus() { }
        }

        sealed class StatusMessage : GPMStatusMessage
        {
            public string Message { get; set; }
        }

        sealed class Messages : GPMStatusMsgCollection
        {
            readonly StatusMessage[] items;
            public Messages(string[] texts) { items = texts.Select(t => new StatusMessage { Message = t }).ToArray(); }
            public int Count => items.Length;
            public IEnumerator GetEnumerator() => items.GetEnumerator();
        }

        sealed class Policies : GPMGPOCollection
        {
            readonly Policy[] items;
            public Policies(IEnumerable<Policy> found) { items = found.ToArray(); }
            public int Count => items.Length;
            public IEnumerator GetEnumerator() => items.GetEnumerator();
        }

        sealed class Criteria : GPMSearchCriteria
        {
            public string Id;
            public void Add(GPMSearchProperty searchProperty, GPMSearchOperation searchOperation, object varValue)
            {
                Assert.Equal(GPMSearchProperty.gpoID, searchProperty);
                Assert.Equal(GPMSearchOperation.opEquals, searchOperation);
                Id = (string)varValue;
            }
        }

        sealed class TestDomain : GPM, IGPM2, IGPMDomain
        {
            public readonly List<Policy> All = new List<Policy>();
            public string DomainController => "dc1.corp.test";
            public string Domain => "corp.test";
            public GPMGPO GetGPO(string bstrGuid) => throw new NotSupportedException();
            public GPMGPOCollection SearchGPOs(GPMSearchCriteria criteria) =>
                new Policies(All.Where(p => ((Criteria)criteria).Id == null || string.Equals(p.ID, ((Criteria)criteria).Id, StringComparison.OrdinalIgnoreCase)));
            public IGPMDomain GetDomain(string bstrDomain, string bstrDomainController, int lDCFlags) => throw new NotSupportedException();
            public GPMSearchCriteria CreateSearchCriteria() => new Criteria();
            public void InitializeReporting(string bstrAdmPath) { }

            public Policy Add(string name)
            {
                var policy = new Policy { ID = Guid.NewGuid().ToString("B").ToUpper(), DisplayName = name };
                All.Add(policy);
                return policy;
            }
        }

        sealed class Generator : IGroupPolicyReportGenerator
        {
            public readonly List<string> Saved = new List<string>();
            public void Save(string gpoId, string dcRole, string domainController, string filePath)
            {
                Saved.Add(string.Join("|", gpoId, dcRole, domainController, filePath));
                File.WriteAllText(filePath, gpoId);
            }
        }

        readonly TestDomain domain = new TestDomain();
        readonly Generator generator = new Generator();

        GroupPolicyReportFactory Factory()
        {
            var factory = new GroupPolicyReportFactory("corp.test:Baseline", generator);
            foreach (string field in new[] { "m_obj_GPM", "m_objDomain" })
            {
                typeof(GroupPolicyReportFactory).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(factory, domain);
            }

            return factory;
        }

        static PolicyIdCmdArgumentContainer Select(PolicyIdCmdActionType type, params Guid[] ids)
        {
            var container = new PolicyIdCmdArgumentContainer { CmdTypeArgument = type };
            container.PolicyIdList.AddRange(ids);
            return container;
        }

        [Fact]
        public void ReportsTheIncludedPoliciesIntoTheirFoldersAndFailsUnknownIds()
        {
            Policy a = domain.Add("Default Domain Policy");
            domain.Add("Other");
            Guid unknown = Guid.NewGuid();

            GroupPolicyResult[] results = Factory().GenerateHtmlReport(Select(PolicyIdCmdActionType.Include, new Guid(a.ID), unknown), dir).ToArray();

            string report = Path.Combine(dir, a.ID, "DesiredState.htm");
            Assert.Equal(new[] { a.ID + "|Baseline|dc1.corp.test|" + report }, generator.Saved);
            Assert.Equal(a.ID, File.ReadAllText(report));
            Assert.Equal(2, results.Length);
            Assert.Equal(("Default Domain Policy", a.ID, GroupPolicyGenerationResult.Succeeded), (results[0].Name, results[0].Id, results[0].Result));
            Assert.Equal((unknown.ToString(), GroupPolicyGenerationResult.Failed), (results[1].Id, results[1].Result));
            Assert.Contains("not found", results[1].Error);
        }

        [Fact]
        public void ExcludedPoliciesAreLeftOut()
        {
            Policy a = domain.Add("A");
            Policy b = domain.Add("B");

            GroupPolicyResult[] rest = Factory().GenerateHtmlReport(Select(PolicyIdCmdActionType.Exclude, new Guid(a.ID)), dir).ToArray();

            Assert.Equal(new[] { b.ID }, rest.Select(r => r.Id));
            Assert.False(Directory.Exists(Path.Combine(dir, a.ID)));
        }

        [Fact]
        public void BackupFailsAPolicyWhoseBackupGaveStatusMessages()
        {
            Policy a = domain.Add("A");
            Policy b = domain.Add("B");
            b.BackupMessages = new[] { "Access denied." };

            GroupPolicyResult[] results = Factory().CreateGpoBackup(Select(PolicyIdCmdActionType.Exclude), dir).ToArray();

            Assert.Equal(a.ID, File.ReadAllText(Path.Combine(dir, a.ID, "Backup.xml")));
            Assert.Equal(GroupPolicyGenerationResult.Succeeded, results[0].Result);
            Assert.Equal(GroupPolicyGenerationResult.Failed, results[1].Result);
            Assert.Equal("Backup Creation Failed for B : " + b.ID + "Access denied." + Environment.NewLine, results[1].Error);
        }
    }
}

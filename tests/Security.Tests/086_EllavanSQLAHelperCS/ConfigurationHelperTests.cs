using System;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Helper.CS.Helpers;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.SQLAHelper
{
    [Collection("AuditCore store")]
    public class ConfigurationHelperTests : StoreFolderTest
    {
        const string MoId = "7";
        readonly IConfigServer server = ConfigServerFactory.GetInstance();

        void StoreManagedObject(Action<IACNode> fill)
        {
            using (IACNode root = ACNodeFactory.CreateNode("monitoringobjects"))
            {
                fill(root.AddChild(MoId));
                server.Store(root, EnumStoreMode.esmUpdate);
            }
        }

        static void AddItem(IACNode scope, string id, string type, string name)
        {
            scope.AddChild(id, type).SetAttribute("Name", name);
        }

        [Fact]
        public void LoadsMonitoredServersAvailabilityGroupsAndAccounts()
        {
            StoreManagedObject(mo =>
            {
                IACNode scope = mo.AddChild("scope");
                AddItem(scope, "item1", "sqlserver", "SQL01");
                IACNode account = scope.ChildrenDict["item1"].AddChild("Account");
                account.SetAttribute("UserName", @"CORP\sqlaudit");
                account.SetAttribute("Password", "own");
                AddItem(scope, "item2", "sqlserver_ag", "AG01");
                scope.ChildrenDict["item2"].SetAttribute("AgName", "Sales");
                AddItem(scope, "item3", "sqlserver", "SQL02");
                scope.ChildrenDict["item3"].AddChild("Account").SetAttribute("DefaultAccount", true);
                AddItem(scope, "item4", "Database", "NotAnItem");
                mo.AddChild("streams").SetAttribute("UserName", @"CORP\collector");
            });

            using (ScopeProvider provider = ConfigurationHelper.LoadScopeConfiguration(server, MoId))
            {
                Assert.Equal(new[] { "SQL01", "SQL02" }, provider.GetServerItems().Select(i => i.Name).OrderBy(n => n).ToArray());
                IItemInfo ag = Assert.Single(provider.GetAgItems());
                Assert.Equal("item2", ag.Id);
                Assert.Equal("Sales", ag.AgName);
                Assert.Equal("Replica", ag.ItemTypeDescription);

                IItemInfo own = provider.GetAllItems().Single(i => i.Id == "item1");
                Assert.Equal(@"CORP\sqlaudit", own.AccountInfo.UserName);
                Assert.Equal("own", own.AccountInfo.Password);
                Assert.Null(own.AgName);
                // No Account node, or one that asks for the default: the managed object's account.
                Assert.Equal(@"CORP\collector", ag.AccountInfo.UserName);
                Assert.Equal(@"CORP\collector", provider.GetAllItems().Single(i => i.Id == "item3").AccountInfo.UserName);
            }
        }

        [Fact]
        public void ConfiguredServersAreMatchedOnceInAnyCase()
        {
            StoreManagedObject(mo =>
            {
                AddItem(mo.AddChild("scope"), "item1", "sqlserver", "SQL01");
                mo.AddChild("streams");
            });

            using (ScopeProvider provider = ConfigurationHelper.LoadScopeConfiguration(server, MoId))
            {
                Assert.Null(provider.GetItem("sql01"));
                provider.AddServer("sql01", new System.Collections.Generic.List<string> { "master" });
                provider.AddServer("SQL01", new System.Collections.Generic.List<string>());
                provider.AddServer("OTHER", new System.Collections.Generic.List<string>());

                IServer found = Assert.Single(provider.GetSingleServers());
                Assert.Equal("item1", provider.GetItem(found).Id);
                Assert.Equal("item1", provider.GetItem("Sql01").Id);
                Assert.Null(provider.GetItem("OTHER"));
            }
        }

        [Fact]
        public void MissingScopeFails()
        {
            Assert.Throws<Hrx>(() => ConfigurationHelper.LoadScopeConfiguration(server, MoId));
        }

        [Fact]
        public void LoadsTheOmitListByActionAndAnEmptyOneWhenThereIsNone()
        {
            OmitInfoList none = ConfigurationHelper.LoadUIOmits(server, MoId);
            Assert.False(none.UseExclude);
            Assert.All(none.ExcludeList.Values, Assert.Empty);

            StoreManagedObject(mo =>
            {
                IACNode omit = mo.AddChild("omit");
                omit.SetAttribute("UseExclude", true);
                IACNode exclude = omit.AddChild("ExcludeList");
                IACNode logons = exclude.AddChild("e1");
                logons.SetAttribute("OmitAction", "Logons");
                logons.SetAttribute("Who", @"CORP\svc");
                exclude.AddChild("e2").SetAttribute("Application", "backup.exe");
                exclude.AddChild("e3").SetAttribute("OmitAction", "all");
                omit.AddChild("IncludeList").AddChild("i1").SetAttribute("OmitAction", "Reads");
            });

            OmitInfoList omits = ConfigurationHelper.LoadUIOmits(server, MoId);
            Assert.True(omits.UseExclude);
            Assert.False(omits.UseInclude);
            Assert.Equal(new[] { @"CORP\svc", "" }, omits.ExcludeList[OmitActionType.Logons].Select(v => v.Who).ToArray());
            // No action means every action; an unknown one ("all", not "ALL") is skipped.
            Assert.Equal("backup.exe", Assert.Single(omits.ExcludeList[OmitActionType.Reads]).Application);
            Assert.Single(omits.ExcludeList[OmitActionType.All]);
            Assert.Single(omits.IncludeList[OmitActionType.Reads]);
            Assert.Empty(omits.IncludeList[OmitActionType.Logons]);
        }

        [Fact]
        public void ExpandsTheShortTermArchivePaths()
        {
            Environment.SetEnvironmentVariable("SQLA_TEST_ARCHIVE", Dir);
            var archive = new ShortTermArchive("%SQLA_TEST_ARCHIVE%/ShortTerm");

            Assert.Equal(Path.Combine(Dir, "ShortTerm"), ConfigurationHelper.GetLocalSavePath(archive));
            Assert.Equal(Path.Combine(Dir, "ShortTerm", "buffers" + MoId), ConfigurationHelper.GetBuffersPath(archive, MoId));
            Assert.Equal(Path.Combine(Dir, "ShortTerm", "common" + MoId), ConfigurationHelper.GetCommonPath(archive, MoId));
            Assert.EndsWith("ShortTerm", ShortTermArchive.GetShortTermArchiveSettings().Path);
            Assert.Throws<ArgumentNullException>(() => new ShortTermArchive(null));
        }

        [Fact]
        public void AcceptsOnlySqlServerAndAvailabilityGroupItems()
        {
            using (IACNode scope = ACNodeFactory.CreateNode("scope"))
            {
                Assert.True(ConfigurationHelper.CheckSqlaItemTypes(scope.AddChild("a", "sqlserver")));
                Assert.True(ConfigurationHelper.CheckSqlaItemTypes(scope.AddChild("b", "sqlserver_ag")));
                Assert.False(ConfigurationHelper.CheckSqlaItemTypes(scope.AddChild("c", "SqlServer")));
                Assert.False(ConfigurationHelper.CheckSqlaItemTypes(scope.AddChild("d", "Database")));
            }
            Assert.True(ConfigurationHelper.CheckSqlaSitItemTypes("sqlserver"));
            Assert.False(ConfigurationHelper.CheckSqlaSitItemTypes("sqlserver_ag"));
        }
    }
}

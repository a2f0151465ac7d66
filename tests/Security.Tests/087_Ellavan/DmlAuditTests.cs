using System;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Library;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Library.DMLAudit;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.SQLALibrary
{
    [Collection("AuditCore store")]
    public class DmlAuditTests : StoreFolderTest
    {
        static string TraceLine(string guid, string statement)
        {
            // Trace log fields are keyed by hidden ids, so the test writes the ids.
            return guid + "#path#-49799416~-49773813#-49773600~MODIFY#-49802863~CORP\\ann#-49773582~2024-03-04 05:06:07.000#-49773625~"
                   + statement + "#-49802522~WS01#-49773611~app";
        }

        [Fact]
        public void TriggersOfTheAuditedTablesAreSavedAndTheirStatementsReadBackFromTheTrace()
        {
            using (IACNode mos = ACNodeFactory.CreateNode("monitoringobjects"))
            {
                IACNode mo = mos.AddChild("mo1");
                mo.AddChild("scope");
                mo.AddChild("streams");
                IACNode dml = mo.AddChild("DMLConfig");
                dml.SetAttribute("Enabled", true);
                IACNode rules = dml.AddChild("Rules");
                IACNode include = rules.AddChild("r1");
                include.SetAttribute("Type", (int)DMLRuleType.Include);
                include.SetAttribute("DatabaseName", "Sales");
                IACNode exclude = rules.AddChild("r2");
                exclude.SetAttribute("Type", (int)DMLRuleType.Exclude);
                exclude.SetAttribute("TableName", "Orders");
                exclude.SetAttribute("ColumnName", "Note");
                ConfigServerFactory.GetInstance().Store(mos, EnumStoreMode.esmUpdate);
            }
            string dir = Path.Combine(Dir, "SQL01");
            var saver = new DataSaver(new Server("SQL01"), dir);
            saver.StartSession();

            using (var taskInfo = new TaskInfo("mo1"))
            {
                var manager = new DMLAuditManager(saver, taskInfo, null, new EventWriter(), CancellationToken.None);
                manager.ProcessDetail(new DBTableDetail { server = "SQL01", db = "Sales", schema_name = "dbo", name = "Orders" });
                manager.ProcessDetail(new DBTableDetail { server = "SQL01", db = "HR", schema_name = "dbo", name = "People" });
                foreach (var column in new[] { "Id", "Price", "Note" })
                    manager.ProcessDetail(new DBColumnsDetail { db = "Sales", schema_name = "dbo", table_name = "Orders", name = column, primary_key = column == "Id" });
                manager.GenerateTriggers();
                manager.SaveServerTriggersInfo();

                DMLAuditTrigger trigger = Assert.Single(manager.Triggers);
                Assert.Equal(("Sales", "dbo", "Orders"), (trigger.DatabaseName, trigger.TableSchemaName, trigger.TableName));
                Assert.Equal(new[] { "Id" }, trigger.PKeys);
                Assert.Equal(new[] { "Id", "Price" }, trigger.AuditColumns.Select(c => c.Name));
            }

            string trace = Path.Combine(dir, "dml.trc");
            File.WriteAllLines(trace, new[]
            {
                TraceLine("SQL01.Sales.dbo", "UPDATE dbo.Orders SET Price = 12"),
                TraceLine("SQL01.Sales.dbo", "UPDATE dbo.Customers SET Name = 'x'"),
                TraceLine("SQL01.HR.dbo", "UPDATE dbo.Orders SET Price = 1"),
            }, Encoding.Unicode);
            Zipper.CompressFile(trace);

            SQLChange change = Assert.Single(DMLAuditCollector.LoadCollectedInfoFromTrace(
                "dml.trc", Path.GetFileName(saver.TriggersFullName), "SQL01", dir, CancellationToken.None));
            Assert.Equal("SQL01.Sales.dbo.Orders", change.strObjectPath);
            Assert.Equal(ChangeType.ctModify, change.ctChangeType);
            Assert.Equal(@"CORP\ann", change.ChangedBy);
            Assert.Equal(new DateTime(2024, 3, 4, 5, 6, 7), change.when);
            Assert.Equal("-49773813", change.arrDetails.Single().strNewVal);
        }
    
        [Fact]
        public void TriggerScriptIsBuiltWithTheDmlOmits()
        {
            using (IACNode mos = ACNodeFactory.CreateNode("monitoringobjects"))
            {
                IACNode mo = mos.AddChild("mo1");
                mo.AddChild("scope");
                mo.AddChild("streams");
                IACNode omit = mo.AddChild("omit");
                omit.SetAttribute("UseExclude", true);
                IACNode list = omit.AddChild("ExcludeList");
                IACNode dml = list.AddChild("o1");
                dml.SetAttribute("OmitAction", "DML");
                dml.SetAttribute("Who", "etl");
                IACNode logons = list.AddChild("o2");
                logons.SetAttribute("OmitAction", "Logons");
                logons.SetAttribute("Who", "night");
                ConfigServerFactory.GetInstance().Store(mos, EnumStoreMode.esmUpdate);
            }

            using (var taskInfo = new TaskInfo("mo1"))
            {
                var trigger = new DMLAuditTrigger("Sales", "dbo", "Orders");
                trigger.PKeys.Add("Id");
                // The script's text is hidden; building it reads the DML omits.
                Assert.NotEmpty(trigger.GetCreateScript(DMLAuditMaximumRows.RowAll, taskInfo.UIOmit, true));

                Assert.Equal(new[] { "etl" }, taskInfo.UIOmit.ExcludeList[OmitActionType.Dml].Select(v => v.Who));
            }
        }
}
}

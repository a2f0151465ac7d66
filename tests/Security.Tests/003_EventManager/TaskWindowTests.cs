extern alias EventManagerExe;

using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ELMLib;
using ELMLib.Configuration;
using ELMLib.Helpers;
using Security.Tests.Collectors;
using sessioninterfaces.ComputerCollectionTypes;
using Xunit;
using MainDlg = EventManagerExe::EventManager.UI.MainDlg;
using SingeUI = EventManagerExe::EventManager.UI.SingeUI;
using AddScopeItemForm = EventManagerExe::EventManager.UI.AddScopeItemForm;
using FormRules = EventManagerExe::EventManager.FormRules;

namespace Security.Tests.EventManager
{
    [Collection("WinForms")]
    public class TaskWindowTests : EventManagerRun
    {
        private const string WindowMutex = "-1020363917"; // the hidden mutex name's id

        public TaskWindowTests()
        {
            StoreManagedObjectsRoot();
        }

        // A task as the window keeps it: its settings file and its scheduled task.
        private static System.Guid StoreTask(string name, int smtpPort)
        {
            TaskInfo task = TaskInfo.Default(new ConfigServerCommonConfiguration());
            task.Profile = name;
            task.SmtpSettings.Server = "127.0.0.1";
            task.SmtpSettings.Port = smtpPort;
            task.SmtpSettings.From = "elm@corp.example";
            task.SmtpSettings.UseSSL = false;
            task.SmtpSettings.Emails.Add("admin@corp.example");
            task.SharedObjectList.Add(DiscoverySharedObject.CreateDiscoverySharedObject(PlatformCollection.DefaulCollection[4], new ComputerNameSource("srv1")));
            task.RuleCollection.FolderPath = System.IO.Path.Combine(ProductInfo.GetProductInfo().LocalStorage, ProductInfo.GetProductInfo().RuleDirName, name);
            task.RuleCollection.Add(new Rule { Name = "Logons", Type = RuleType.User });
            task.RuleCollection.SaveAll();
            task.Save();
            ScheduledTasksWraper.UpdateTask(Helper.GetScheduledTaskName(task.MoGuid), name, true, CmdLineParser.GenerateCmdLine(task));
            return task.MoGuid;
        }

        [Fact]
        public void TheWindowListsTheTaskAndShowsItsSettings()
        {
            {
                StoreTask("Plan1", 2525);
                string[] listed = null, rules = null;
                string server = null, scope = null, traces;
                using (var driver = new FormDriver()
                    .On<SingeUI>(f =>
                    {
                        listed = f.TasksList.Items.Cast<string>().ToArray();
                        f.GetType().GetMethod("OpenSelected", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, null);
                    })
                    .On<MainDlg>(f =>
                    {
                        server = FormDriver.Field<TextBox>(f, "tbSMTPServer").Text;
                        ListView scopeList = FormDriver.Field<ListView>(f, "scopeList");
                        scope = scopeList.Items.Count > 0 ? scopeList.Items[0].Text : null;
                        FormDriver.Call(f, "btnAddRules_Click");
                    })
                    .On<FormRules>(f =>
                    {
                        rules = FormDriver.Field<ListView>(f, "lvRules").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                        f.Close();
                    })
                    .On<MainDlg>(f => f.Close())
                    .On<SingeUI>(f => f.Close()))
                {
                    traces = RunMain();
                    Assert.True(driver.Done, driver.Stuck + traces);
                }

                Assert.Equal(new[] { "Plan1" }, listed);
                Assert.Equal("127.0.0.1", server);
                Assert.Equal("srv1", scope);
                Assert.Equal(new[] { "Logons" }, rules);
            }
        }

        [Fact]
        public void AChangeIsSavedBack()
        {
            System.Guid moGuid = StoreTask("Plan1", 2525);
            // The managed object's legacy node, which the product's console keeps in the store.
            using (Ellavan.AuditCore.IACNode system = Ellavan.AuditCore.ACNodeFactory.CreateNode("System"))
            {
                system.AddChild("Ellavan_Auditor").AddChild("ManagedObjects").AddChild("{8985e910-9c18-405e-9963-f150b1c4079e}")
                    .AddChild("1").AddChild("0").AddChild(moGuid.ToString());
                Server.Store(system, Ellavan.AuditCore.EnumStoreMode.esmUpdate);
            }
            string traces;
            using (var driver = new FormDriver()
                .On<SingeUI>(f => f.GetType().GetMethod("OpenSelected", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, null))
                .On<MainDlg>(f =>
                {
                    FormDriver.Field<TextBox>(f, "tbSMTPServer").Text = "localhost";
                    FormDriver.Call(f, "btnOK_Click");
                })
                .Answer(DialogResult.Yes) // the account this machine cannot check: kept
                .Answer(DialogResult.OK)  // saved
                .On<SingeUI>(f => f.Close()))
            {
                traces = RunMain();
                Assert.True(driver.Done, driver.Stuck + traces);
            }
            Assert.Equal("localhost", TaskInfo.Load("Plan1", new ConfigServerCommonConfiguration()).SmtpSettings.Server);
        }

        [Fact]
        public void TheSmtpTestMailsEachRecipient()
        {
            using (var smtp = new Security.Tests.PEA.SmtpListener())
            {
                StoreTask("Plan1", smtp.Port);
                string traces;
                using (var driver = new FormDriver()
                    .On<SingeUI>(f => f.GetType().GetMethod("OpenSelected", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, null))
                    .On<MainDlg>(f => FormDriver.Call(f, "btnTestSmtp_Click"))
                    .Answer(DialogResult.OK) // the result
                    .On<MainDlg>(f => f.Close())
                    .On<SingeUI>(f => f.Close()))
                {
                    traces = RunMain();
                    Assert.True(driver.Done, driver.Stuck + traces);
                }
                Assert.Equal(new[] { "administrator@company.example", "admin@corp.example" }, smtp.Messages.SelectMany(m => m.To).ToArray());
            }
        }

        [Fact]
        public void AnIpRangeItsSourceRejectsIsRefusedWithAMessage()
        {
            StoreTask("Plan1", 2525);
            int scopeItems = -1;
            string traces;
            using (var driver = new FormDriver()
                .On<SingeUI>(f => f.GetType().GetMethod("OpenSelected", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, null))
                .On<MainDlg>(f => FormDriver.Call(f, "btnAddScope_Click"))
                .On<AddScopeItemForm>(f =>
                {
                    FormDriver.Field<RadioButton>(f, "rbIpRange").Checked = true;
                    Control range = FormDriver.Field<Control>(f, "rangeUC");
                    FormDriver.Field<TextBox>(range, "txtFrom").Text = "10.0.0.9";
                    FormDriver.Field<TextBox>(range, "txtTo").Text = "10.0.0.1";
                    FormDriver.Field<Button>(f, "btnOK").PerformClick();
                })
                .Answer(DialogResult.OK)
                .On<AddScopeItemForm>(f => f.Close())
                .On<MainDlg>(f => { scopeItems = FormDriver.Field<ListView>(f, "scopeList").Items.Count; f.Close(); })
                .On<SingeUI>(f => f.Close()))
            {
                traces = RunMain();
                Assert.True(driver.Done, driver.Stuck + traces);
            }
            Assert.Equal(1, scopeItems);
        }

        [Fact]
        public void ASecondInstanceFindsTheWindowTakenAndReturns()
        {
            using (var held = new Mutex(false, WindowMutex))
            using (var driver = new FormDriver().On<Form>(f => f.Close()))
            {
                string traces = RunMain();
                Assert.False(driver.Done);
                Assert.Contains("mutex isn't available", traces);
            }
        }
    }
}

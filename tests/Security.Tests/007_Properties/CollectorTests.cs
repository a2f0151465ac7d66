extern alias IUTExe;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ellavan.AuditCore;
using Ellavan.IUT.Library;
using Security.Tests.Collectors;
using Security.Tests.PEA;
using Xunit;

namespace Security.Tests.IUTUI
{
    [Collection("WinForms")]
    public class CollectorTests : ProductFoldersTest
    {
        private string TasksDir => Path.Combine(Dir, "tasks");

        // The product's store holds its data collection settings (here none: no common SMTP server).
        public CollectorTests()
        {
            using (IACNode audit = Server.RetrieveByPath("/Root/Audit"))
            {
                audit.AddChild("Data collection");
                Server.Store(audit, EnumStoreMode.esmUpdate);
            }
        }

        private void StoreLicence(string type)
        {
            using (IACNode licenses = ACNodeFactory.CreateNode("LicenseCounters"))
            {
                IACNode info = licenses.AddChild(ConfigurationManager.auditedSystemGuid).AddChild("LicenseInfo");
                info.SetAttribute("Type", type);
                info.SetAttribute("ExpirationDate", "INT_MAX");
                Server.Store(licenses, EnumStoreMode.esmUpdate);
            }
        }

        // A task profile as the program keeps it: its file and its scheduled task.
        private static CTaskInfo WriteTask(string name)
        {
            CTaskInfo task = CTaskInfo.Default();
            task.MPName = name;
            ScheduledTasksWraper.UpdateTask(HelperFunc.GetScheduledTaskName(task.moGuid), name, true, CmdLineParser.GenerateCmdLine(task));
            return task;
        }

        private bool Scheduled(CTaskInfo task) => File.Exists(Path.Combine(TasksDir, HelperFunc.GetScheduledTaskName(task.moGuid) + ".job"));

        private static void RunMain() => typeof(IUTExe::TaskListForm).Assembly.EntryPoint.Invoke(null, null);

        [Fact]
        public void WithoutALicenceTheListShowsTheLicenceStateAndCloses()
        {
            using (var driver = new FormDriver().On<IUTExe::LicenseStatusForm>(f => f.Close()))
            {
                RunMain();
                Assert.True(driver.Done, driver.Stuck);
            }
        }

        [Fact]
        public void TheListShowsTheTaskFilesRemovesOneWithItsScheduledTaskAndReloadsACancelledEdit()
        {
            StoreLicence("Enterprise");
            CTaskInfo nightly = WriteTask("Nightly"), weekly = WriteTask("Weekly");
            string[] listed = null;
            ListViewItem weeklyItem = null;

            using (var driver = new FormDriver()
                .On<IUTExe::TaskListForm>(f =>
                {
                    var list = FormDriver.Field<ListView>(f, "listView");
                    listed = list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t).ToArray();
                    list.Items.Cast<ListViewItem>().First(i => i.Text == "Nightly").Selected = true;
                    FormDriver.Call(f, "btnRemove_Click");
                    weeklyItem = list.Items.Cast<ListViewItem>().Single();
                    weeklyItem.Selected = true;
                    FormDriver.Call(f, "buttonEdit_Click");
                    f.Close();
                })
                .Answer(DialogResult.Yes)
                .On<IUTExe::InactiveTaskForm>(f =>
                {
                    FormDriver.Field<Control>(f, "_taskName").Text = "Changed";
                    FormDriver.Call(f, "BtnCancel_Click");
                })
                .Answer(DialogResult.Yes))
            {
                RunMain();
                Assert.True(driver.Done, driver.Stuck);
            }

            Assert.Equal(new[] { "Nightly", "Weekly" }, listed);
            Assert.False(File.Exists(HelperFunc.GetTaskinfoFilePath(nightly)));
            Assert.False(Scheduled(nightly));
            Assert.True(Scheduled(weekly));
            Assert.Equal("Weekly", ((CTaskInfo)weeklyItem.Tag).MPName);
        }

        [Fact]
        public void ANewTaskNamedLikeAnotherIsRefusedAndAValidOneIsSavedWithItsScheduledTask()
        {
            StoreLicence("Enterprise");
            Globals.License = new Ellavan.IUT.Library.License.LicenseManager(Server);
            var tasks = new List<CTaskInfo> { WriteTask("Nightly") };
            void Fill(Form f, string name)
            {
                FormDriver.Field<Control>(f, "_taskName").Text = name;
                FormDriver.Field<Control>(f, "_workDomain").Text = "localhost";
                FormDriver.Field<Control>(f, "_adminAddrs").Text = "it@localhost";
                FormDriver.Field<Control>(f, "_smtpServer").Text = "localhost";
                FormDriver.Field<Control>(f, "msk_fromAddr").Text = "iut@localhost";
                FormDriver.Field<Control>(f, "_accName").Text = "svc";
                FormDriver.Field<Control>(f, "_accPasswd").Text = "pw";
                // The managed object is registered in the store, where its run-as account is kept.
                StoreLegacyManagedObject("00000000-0000-0000-0000-000000000033", FormDriver.Field<CTaskInfo>(f, "_task").moGuid);
                FormDriver.Call(f, "OnOKButtonClick");
            }

            using (var driver = new FormDriver()
                .On<IUTExe::TaskListForm>(f => { FormDriver.Call(f, "btnAdd_Click"); f.Close(); })
                .On<IUTExe::InactiveTaskForm>(f => Fill(f, "NIGHTLY"))
                .Answer(DialogResult.OK)
                .On<IUTExe::InactiveTaskForm>(f => Fill(f, "Weekly"))
                // The run-as account cannot log on here (no LogonUser): save it anyway.
                .Answer(DialogResult.Yes)
                .Answer(DialogResult.OK))
            {
                Application.Run(new IUTExe::TaskListForm(tasks));
                Assert.True(driver.Done, driver.Stuck);
            }

            Assert.Equal(new[] { "Nightly", "Weekly" }, tasks.Select(t => t.MPName));
            CTaskInfo saved = tasks[1];
            Assert.Equal("Weekly", CTaskInfo.LoadTaskInfo(HelperFunc.GetTaskinfoFilePath(saved)).MPName);
            using (var scheduler = new PrivaLio.TaskScheduler.ScheduledTasks())
            using (PrivaLio.TaskScheduler.Task task = scheduler.OpenTask(HelperFunc.GetScheduledTaskName(saved.moGuid)))
                Assert.Equal("-xmlcfg=" + saved.Profile, task.Parameters);
        }
    }
}

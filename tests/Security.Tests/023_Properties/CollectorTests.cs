extern alias PEAExe;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ellavan.AuditCore;
using Ellavan.PEA.Library;
using Security.Tests.Collectors;
using Security.Tests.PEA;
using Xunit;

namespace Security.Tests.PEAUI
{
    [Collection("WinForms")]
    public class CollectorTests : ProductFoldersTest, IDisposable
    {
        private readonly List<string> templateFolders = new List<string>();

        private void StoreLicence(string type)
        {
            using (IACNode licenses = ACNodeFactory.CreateNode("LicenseCounters"))
            {
                IACNode info = licenses.AddChild(ConfigurationManager.AuditedSystemGuid).AddChild("LicenseInfo");
                info.SetAttribute("Type", type);
                info.SetAttribute("ExpirationDate", "INT_MAX");
                Server.Store(licenses, EnumStoreMode.esmUpdate);
            }
        }

        // A task as the program keeps it: its file and its scheduled task.
        private CTaskInfo WriteTask(string name)
        {
            CTaskInfo task = CTaskInfo.GetDefault();
            task.MPName = name;
            task.StoreTaskInfo(HelperFunc.GetTaskinfoFilePath(task));
            ScheduledTasksWraper.UpdateTask(HelperFunc.GetScheduledTaskName(task.MoGuid), name, true, CmdLineParser.GenerateCmdLine(task));
            return task;
        }

        private bool Scheduled(CTaskInfo task) => File.Exists(Path.Combine(Dir, "tasks", HelperFunc.GetScheduledTaskName(task.MoGuid) + ".job"));

        private static void RunMain(params string[] args) => typeof(PEAExe::TaskListForm).Assembly.EntryPoint.Invoke(null, new object[] { args });

        // The templates go beside the program (here the test host): each test removes its own.
        private string TemplateFolder(CTaskInfo task)
        {
            string folder = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Reports", task.TemplateFolder);
            templateFolders.Add(folder);
            return folder;
        }

        public new void Dispose()
        {
            foreach (string folder in templateFolders.Where(Directory.Exists))
            {
                Directory.Delete(folder, true);
                if (!Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(folder)).Any())
                    Directory.Delete(Path.GetDirectoryName(folder));
            }
            base.Dispose();
        }

        [Fact]
        public void WithoutALicenceTheListShowsTheLicenceStateAndCloses()
        {
            using (var driver = new FormDriver().On<PEAExe::LicenseForm>(f => f.Close()))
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
                .On<PEAExe::TaskListForm>(f =>
                {
                    var list = FormDriver.Field<ListView>(f, "_tasksList");
                    listed = list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t).ToArray();
                    list.Items.Cast<ListViewItem>().First(i => i.Text == "Nightly").Selected = true;
                    FormDriver.Call(f, "_delete_Click");
                    weeklyItem = list.Items.Cast<ListViewItem>().Single();
                    weeklyItem.Selected = true;
                    FormDriver.Call(f, "_properties_Click");
                    f.Close();
                })
                .Answer(DialogResult.Yes)
                .On<PEAExe::SettingsForm>(f =>
                {
                    FormDriver.Field<Control>(f, "_name").Text = "Changed";
                    f.DialogResult = DialogResult.Cancel;
                }))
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
        public void ANewTaskNamedLikeAnotherIsRefusedAndAValidOneIsSavedWithItsTemplatesAndScheduledTask()
        {
            StoreLicence("Enterprise");
            Ellavan.PEA.Library.Program.License = new Ellavan.PEA.Library.License.LicenseManager(Server);
            var tasks = new List<CTaskInfo> { WriteTask("Nightly") };
            void Save(Form f, string name)
            {
                FormDriver.Field<Control>(f, "_name").Text = name;
                FormDriver.Field<Control>(f, "_admins").Text = "it@localhost;help@localhost";
                TemplateFolder(((PEAExe::SettingsForm)f).GetTaskInfo());
                FormDriver.Call(f, "OnOk");
            }

            using (var driver = new FormDriver()
                .On<PEAExe::TaskListForm>(f => { FormDriver.Call(f, "_add_Click"); f.Close(); })
                .On<PEAExe::SettingsForm>(f => Save(f, "NIGHTLY"))
                .Answer(DialogResult.OK)
                .On<PEAExe::SettingsForm>(f => Save(f, "Weekly")))
            {
                Application.Run(new PEAExe::TaskListForm(tasks));
                Assert.True(driver.Done, driver.Stuck);
            }

            Assert.Equal(new[] { "Nightly", "Weekly" }, tasks.Select(t => t.MPName));
            CTaskInfo saved = CTaskInfo.LoadTaskInfo(HelperFunc.GetTaskinfoFilePath(tasks[1]));
            Assert.Equal("Weekly", saved.MPName);
            Assert.Equal(new[] { "it@localhost", "help@localhost" }, saved.LstAdminAddrs.Cast<string>());
            Assert.True(File.Exists(saved.AdminReportTemplate));
            using (var scheduler = new PrivaLio.TaskScheduler.ScheduledTasks())
            using (PrivaLio.TaskScheduler.Task task = scheduler.OpenTask(HelperFunc.GetScheduledTaskName(saved.MoGuid)))
                Assert.Equal(CmdLineParser.GenerateCmdLine(saved), task.Parameters);
        }

        [Fact]
        public void TheTasksDialogsWriteTheirChoicesBackIntoTheTask()
        {
            CTaskInfo task = CTaskInfo.GetDefault();
            task.LstGroups = new System.Collections.ArrayList { "S-1-5-21-1-2-3-513", "S-1-5-21-1-2-3-512" };

            using (var driver = new FormDriver()
                .On<PEAExe::SettingsForm>(f =>
                {
                    FormDriver.Call(f, "OnNotifications");
                    FormDriver.Call(f, "OnPasswordAge");
                    FormDriver.Call(f, "OnGroups");
                    f.Close();
                })
                .On<PEAExe::SmtpNotificationForm>(f =>
                {
                    FormDriver.Field<CheckBox>(f, "bUseWildcardSamCheckBox").Checked = true;
                    FormDriver.Field<Control>(f, "ExcludeUsersWithSpecProfilesTextEdit").Text = "svc*;;adm*";
                    FormDriver.Call(f, "BOkClick");
                })
                .On<PEAExe::PasswordAgeDialog>(f =>
                {
                    FormDriver.Field<RadioButton>(f, "customAgeRadio").Checked = true;
                    FormDriver.Field<Control>(f, "ageTextBox").Text = "45";
                    FormDriver.Call(f, "OnOkClick");
                })
                .On<PEAExe::PrincipalPickerForm>(f =>
                {
                    FormDriver.Field<ListView>(f, "listView").Items["S-1-5-21-1-2-3-512"].Selected = true;
                    FormDriver.Call(f, "OnRemoveClick");
                    FormDriver.Call(f, "OnOkClick");
                }))
            {
                Application.Run(new PEAExe::SettingsForm(task, null));
                Assert.True(driver.Done, driver.Stuck);
            }

            Assert.True(task.BFilterByAccountName);
            Assert.Equal(new[] { "svc*", "adm*" }, task.LstUsersWildcards.Cast<string>());
            Assert.Equal(45, task.NManMaxPwdAge);
            Assert.Equal(new[] { "S-1-5-21-1-2-3-513" }, task.LstGroups.Cast<string>());
        }

        [Fact]
        public void TheTasksCommandLineRunsItAndReportsToTheAdministrators()
        {
            StoreLicence("Enterprise");
            CTaskInfo task = WriteTask("Nightly");
            task.StrDomainName = "nodomain.invalid";
            task.SmtpServer = "127.0.0.1";
            task.LstAdminAddrs = new System.Collections.ArrayList { "it@corp.local" };
            task.BNotifyAdmins = true;
            task.AdminReportTemplate = Path.Combine(Dir, "admin.htm");
            File.WriteAllText(task.AdminReportTemplate, "<html>report</html>");
            StoreLegacyManagedObject(ConfigurationManager.AuditedSystemGuid, task.MoGuid);
            using (var smtp = new SmtpListener())
            {
                task.SmtpPort = smtp.Port;
                task.StoreTaskInfo(HelperFunc.GetTaskinfoFilePath(task));

                // The task scheduler hands the line to the program as its arguments, quotes removed.
                RunMain(CmdLineParser.GenerateCmdLine(task).Replace("\"", string.Empty));

                // No directory to reach: nobody to notify, the administrators get the report.
                Assert.Equal(new[] { "it@corp.local" }, smtp.Messages.Single().To);
            }
        }
    }
}

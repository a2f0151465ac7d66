using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ellavan.Setup.CustomActions;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace Security.Tests.SetupCustomActionsTests
{
    /// <summary>
    /// Tests that open forms run alone, one after another: Mono keeps one WinForms message queue
    /// for the process, and a prompt answered by a test must be the only form open.
    /// </summary>
    [CollectionDefinition("WinForms", DisableParallelization = true)]
    public class WinFormsCollection
    {
    }

    // A process with a name of its own: a copy of sleep.
    [Collection("WinForms")]
    public class RestrictedProcessesTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ca-" + Guid.NewGuid().ToString("N"));
        private readonly string name = "rp" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly Process process;

        public RestrictedProcessesTests()
        {
            Directory.CreateDirectory(dir);
            File.Copy("/usr/bin/sleep", Path.Combine(dir, name));
            Process.Start("chmod", "+x " + Path.Combine(dir, name)).WaitForExit();
            process = Process.Start(new ProcessStartInfo(Path.Combine(dir, name), "60") { UseShellExecute = false });
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
            process.Dispose();
            Directory.Delete(dir, true);
        }

        private Session NewSession(string list)
        {
            var session = new Session();
            session["ProductName"] = "Suite";
            session["RESTRICTEDPROCESSLIST"] = list;
            session["RESTRICTEDPROCESSDISPLAYNAMES"] = string.Join(";", list.Split(';').Select(p => p + " app"));
            session["MajorVer"] = "10.3";
            return session;
        }

        // Answers the close-application prompt, as the user would, once it is up.
        private static Timer Answer(DialogResult result, Action first = null)
        {
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form prompt = Application.OpenForms.Cast<Form>().FirstOrDefault();
                if (prompt != null)
                {
                    timer.Stop();
                    first?.Invoke();
                    prompt.DialogResult = result;
                }
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void FailsWhenARunningRestrictedProcessIsNotClosed()
        {
            Session session = NewSession("absent" + name + ";" + name);
            using (Answer(DialogResult.Cancel))
            {
                Assert.Equal(ActionResult.Failure, CustomActions.CheckRestrictedProcesses(session));
            }
            Assert.DoesNotContain(session.LogLines, l => l.Contains("Exception"));
        }

        [Fact]
        public void GoesOnOnceTheUserClosedTheProcessAndRetries()
        {
            using (Answer(DialogResult.Retry, () => { process.Kill(); process.WaitForExit(); }))
            {
                Assert.Equal(ActionResult.Success, CustomActions.CheckRestrictedProcesses(NewSession(name)));
            }
        }

        [Fact]
        public void FailsWhenTheListsDoNotPair()
        {
            Session session = NewSession(name);
            session["RESTRICTEDPROCESSDISPLAYNAMES"] = "one;two";

            Assert.Equal(ActionResult.Failure, CustomActions.CheckRestrictedProcesses(session));
        }

        [Fact]
        public void OlderVariantReportsTheRunningProcess()
        {
            Session session = NewSession("absent" + name + ";" + name);
            session["UILevel"] = "5";

            Assert.Equal(ActionResult.Success, CustomActions._CheckRestrictedProcesses(session));

            Assert.Equal("1", session["RESTRICTEDPROCESSRUNNING"]);
            Assert.Equal("Name=" + name + ";", session["RESTRICTEDPROCESSNAME"]);
            Assert.Equal("ID=" + process.Id + ";", session["RESTRICTEDPROCESSID"]);
        }

        [Fact]
        public void OlderVariantAbortsWithoutFullUIAndReportsNoneWhenNoneRuns()
        {
            Session session = NewSession(name);
            session["UILevel"] = "2";
            Assert.Equal(ActionResult.Failure, CustomActions._CheckRestrictedProcesses(session));
            Assert.Single(session.Messages);

            session = NewSession("absent" + name);
            Assert.Equal(ActionResult.Success, CustomActions._CheckRestrictedProcesses(session));
            Assert.Equal("0", session["RESTRICTEDPROCESSRUNNING"]);
        }
    }
}

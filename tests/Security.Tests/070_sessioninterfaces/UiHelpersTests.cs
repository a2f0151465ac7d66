using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using sessioninterfaces;
using sessioninterfaces.Forms;
using Xunit;

namespace Security.Tests.SessionInterfaces
{
    [Collection("sessioninterfaces licence banner")]
    public class UiHelpersTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "si-ui-" + Guid.NewGuid().ToString("N"));

        public UiHelpersTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DirectoryCopierCopiesAFolderWithProgress()
        {
            string source = Path.Combine(dir, "reports");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "a.csv"), new string('a', 5000));
            File.WriteAllText(Path.Combine(source, "b.csv"), "b");
            string target = Path.Combine(dir, "copy");

            // The copy runs on the form's background worker; progress and completion come back
            // through the thread's context. Mono ties every WinForms context to the first UI thread
            // of the process (other tests may own it), so they come on pool threads here, and the
            // test waits for the copied files rather than for the form to close itself.
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            string copiedA = Path.Combine(target, "reports", "a.csv");
            string copiedB = Path.Combine(target, "reports", "b.csv");
            using (var copier = new DirectoryCopier())
            {
                copier.Mode = Mode.Copy;
                copier.SourceItems = new[] { source };
                copier.Destination = target;
                copier.Show();
                Assert.True(copier.Visible);
                var clock = Stopwatch.StartNew();
                while (!(File.Exists(copiedB) && File.Exists(copiedA) && new FileInfo(copiedA).Length == 5000) && clock.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                copier.Close();
            }
            SynchronizationContext.SetSynchronizationContext(previous);

            Assert.Equal(new string('a', 5000), File.ReadAllText(copiedA));
            Assert.Equal("b", File.ReadAllText(copiedB));
            Assert.True(File.Exists(Path.Combine(source, "a.csv")));
        }

        [Fact]
        public void WaitingFormAndSelectNameOpen()
        {
            using (var waiting = new WaitingForm())
            {
                waiting.DescriptionText = "Loading sessions";
                waiting.ShowCancel = true;
                waiting.Show();
                Application.DoEvents();
                Assert.True(waiting.Visible);
                Assert.Equal("Loading sessions", waiting.DescriptionText);
                waiting.Close();
            }

            using (var select = new SelectName())
            {
                select.Show();
                Application.DoEvents();
                Assert.True(select.Visible);
                select.Close();
            }
        }

        [Fact]
        public void LicenseBannerFollowsEnforce()
        {
            using (var form = new Form())
            {
                var banner = new LicenseEnforcementUserControl();
                form.Controls.Add(banner);
                form.Show();
                try
                {
                    LicenseEnforcementUserControl.Enforce = true;
                    Application.DoEvents();
                    Assert.True(banner.Visible);

                    LicenseEnforcementUserControl.Enforce = false;
                    Application.DoEvents();
                    Assert.False(banner.Visible);
                }
                finally
                {
                    LicenseEnforcementUserControl.Enforce = false;
                    form.Close();
                }
            }
        }
    }
}

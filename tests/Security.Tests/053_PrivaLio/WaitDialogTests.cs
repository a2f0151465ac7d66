using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PrivaLio.BackgroundWork;
using Xunit;

namespace Security.Tests.PrivaLioTests
{
    // Forms run their message loops on the test thread; Mono's WinForms takes one such loop at a time.
    [Collection("WinForms")]
    public class WaitDialogTests
    {
        private sealed class Connection
        {
            public bool DialogWasOpen;
        }

        [Fact]
        public void LongOperationShowsTheWaitDialogUntilTheWorkEnds()
        {
            var state = new Connection();
            bool succeeded = false;
            IBackgroundWorker<Connection> worker = BackgroundWorkerCreator.Create<Connection>();
            ((LongOperationWorker<Connection>)worker).SuccessEvent += (s, e) => succeeded = e.EventArg == state;
            worker.ShowWaitProgress("Connecting", "Connecting to SQL Server...", null);

            worker.DoWork(c =>
            {
                for (int i = 0; i < 50 && !c.DialogWasOpen; i++)
                {
                    Thread.Sleep(100);
                    c.DialogWasOpen = Application.OpenForms.Cast<Form>().Any(f => f is WaitProgressBarForm && f.Visible);
                }
            }, state);

            Assert.True(state.DialogWasOpen);
            Assert.True(succeeded);
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is WaitProgressBarForm);
        }
    }
}

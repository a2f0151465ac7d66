using System.Windows.Forms;
using Security.Tests.Collectors;
using Xunit;

namespace Security.Tests.EventManager
{
    [Collection("WinForms")]
    public class InteractiveActionsTests : EventManagerRun
    {
        private const string ViewerAction = "-1020364714", ImportAction = "-1020364725"; // the hidden actions' ids

        public InteractiveActionsTests()
        {
            StoreManagedObjectsRoot();
        }

        [Theory]
        [InlineData(ViewerAction)]
        [InlineData(ImportAction)]
        public void WithoutALicenceTheViewerAndTheImportStopAtTheLicenceMessage(string action)
        {
            string caption = null;
            string traces;
            using (var driver = new FormDriver().On<Form>(f => { caption = f.Text; f.DialogResult = DialogResult.OK; }))
            {
                traces = RunMain(action);
                Assert.True(driver.Done, driver.Stuck + traces);
            }
            Assert.Equal("-1020362939", caption);
            Assert.Contains("License is invalid. -1020364651", traces);
        }
    }
}

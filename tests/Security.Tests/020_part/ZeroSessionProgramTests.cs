using Security.Tests.SitSync;
using Xunit;

namespace Security.Tests.SitZeroSession
{
    [Collection("AuditCore store")]
    public class ZeroSessionProgramTests : SitProgramTest
    {
        const string Collection = "5c0e5b0e-7a37-4c1c-9a43-1d7c2a9b6f10";

        [Fact]
        public void AnInvalidTargetIsRejectedBeforeTheLicenceAndAValidOneStopsThere()
        {
            StoreExpiredLicence();

            Run("Ellavan.Vma.Sit.ZeroSession.exe", "not-a-guid");
            Assert.Contains("Zero session generator started with invalid argument(s) list: not-a-guid", LogText);
            Assert.DoesNotContain("license", LogText);

            // A clean-up request alone is a valid command line (it reaches the licence check).
            Run("Ellavan.Vma.Sit.ZeroSession.exe", "-CleanUpData");
            Assert.Contains("Zero session generator started with argument(s) list: -CleanUpData", LogText);

            // The option is given with its dash, as the scheduler passes it.
            Run("Ellavan.Vma.Sit.ZeroSession.exe", Collection, "-ZeroStateInTime");
            Assert.Contains("Zero session generator started with argument(s) list: " + Collection + " -ZeroStateInTime", LogText);
            Assert.Contains("the license is unavailable or expired", LogText);
            Assert.DoesNotContain("Start Sit.ZeroSession", LogText);
        }
    }
}

using Ellavan.Setup.CustomActions;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace Security.Tests.SetupCustomActionsTests
{
    public class InstallChecksTests
    {
        [Theory]
        [InlineData(@"C:\Program Files\Suite\", "0")]
        [InlineData(@"C:\Suite%TEMP%\", "1")]
        [InlineData(@"C:\Suite;old\", "1")]
        public void FlagsAnInstallPathWithPercentOrSemicolon(string installDir, string flag)
        {
            var session = new Session();
            session["INSTALLDIR"] = installDir;

            Assert.Equal(ActionResult.Success, CustomActions.CheckInstallPathContainsNoRestrictedCharacters(session));
            Assert.Equal(flag, session["INSTALLDIRRESTRICTEDCHARS"]);
        }

        // No collector here has a licence that the product's licence check accepts.
        [Fact]
        public void LicenseCheckFailsTheInstallWhenNoCollectorLicenceIsValid()
        {
            var session = new Session();

            Assert.Equal(ActionResult.Failure, CustomActions.LicenseCheck(session));

            Assert.Equal("Maintenance expired.", Assert.Single(session.Messages).FormatString);
        }
    }
}

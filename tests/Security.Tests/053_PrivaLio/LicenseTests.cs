using PrivaLio;
using Xunit;

namespace Security.Tests.PrivaLioTests
{
    public class LicenseTests
    {
        [Theory]
        [InlineData("")]
        [InlineData("not a licence code!")]
        // A well-formed code whose date, 01/01/(20)00, is long past.
        [InlineData("ExITEhMTExITEhMTExMTExMT")]
        public void CheckLicenseCodeRejectsEmptyMalformedAndExpiredCodes(string code)
        {
            var helper = new LicenseHelper();

            Assert.False(helper.CheckLicenseCode("Example Ltd", "10", code, new[] { "ADCR" }));
            Assert.True(helper.IsLicenseExpired);
        }
    }
}

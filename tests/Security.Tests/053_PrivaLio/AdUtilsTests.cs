using System.Collections.Generic;
using PrivaLio;
using Xunit;

namespace Security.Tests.PrivaLioTests
{
    public class AdUtilsTests
    {
        [Fact]
        public void EscapedAndEncodedValuesComeBackUnchanged()
        {
            const string value = "CN=Smith; John (HR)\r\n100%";
            string escaped = AD_Utils.EscapeString(value, true);
            Assert.DoesNotContain("\n", escaped);
            Assert.DoesNotContain(";", escaped);
            Assert.Equal(value, AD_Utils.UnescapeString(escaped));

            string encoded = AD_Utils.EncodeString("637000000000000000");
            Assert.NotEqual("637000000000000000", encoded);
            Assert.Equal("637000000000000000", AD_Utils.DecodeString(encoded));
        }

        [Theory]
        [InlineData("SRV-SQL01", "srv-*", true)]
        [InlineData("SRV-SQL01", "SRV-SQL0?", true)]
        [InlineData("SRV-SQL01", "*SQL", false)]
        [InlineData("a.b", "a?b", true)]
        [InlineData("axb", "a.b", false)]
        public void WildcardsMatchTheWholeValueIgnoringCase(string value, string pattern, bool expected)
        {
            Assert.Equal(expected, AD_Utils.IsInWildcards(value, pattern));
        }

        [Fact]
        public void WildcardCapturesAreReturnedInOrder()
        {
            var captures = new List<string>();
            Assert.True(AD_Utils.IsInWildcards2("VM.Config.Memory", "VM.*.*", captures, true));
            Assert.Equal(new[] { "Config", "Memory" }, captures);
        }
    }
}

using System;
using EllaVan.CommonHelper;
using Xunit;

namespace Security.Tests.CommonHelper
{
    public class ParserTests
    {
        [Fact]
        public void IsoDatesRoundTripAndOtherFormsAreRejected()
        {
            var utc = new DateTime(2024, 2, 29, 13, 5, 9, DateTimeKind.Utc);
            string text = IsoDateTimeParser.ToString(utc);

            Assert.Equal("2024-02-29T13:05:09Z", text);
            Assert.Equal(utc, IsoDateTimeParser.Parse(text));
            Assert.Throws<ArgumentException>(() => IsoDateTimeParser.Parse("2024-02-29 13:05:09"));
            Assert.Throws<ArgumentException>(() => IsoDateTimeParser.Parse("2023-02-29T13:05:09Z"));
        }

        [Theory]
        [InlineData("jane@example.com", "jane", "example.com")]
        [InlineData(@"EXAMPLE\jane", "jane", "EXAMPLE")]
        public void FactoryParserSplitsUserAndDomain(string name, string user, string domain)
        {
            UserNameParser parser = UserNameParserFactory.GetUserNameParser(name);
            parser.Parse(name);

            Assert.Equal(user, parser.UserName);
            Assert.Equal(domain, parser.Domain);
        }

        [Fact]
        public void Nt4ParserKeepsAUpnWholeAndRejectsEmptyOrUnsplitNames()
        {
            var parser = new Nt4UserNameParser();
            parser.Parse("jane@example.com");
            Assert.Equal("jane@example.com", parser.UserName);
            Assert.Null(parser.Domain);

            Assert.Throws<UserNameParseException>(() => UserNameParserFactory.GetUserNameParser(string.Empty).Parse(string.Empty));
            Assert.Throws<UserNameParseException>(() => parser.Parse("jane"));
            Assert.Throws<UserNameParseException>(() => new UpnUserNameParser().Parse("@example.com"));
        }
    }
}

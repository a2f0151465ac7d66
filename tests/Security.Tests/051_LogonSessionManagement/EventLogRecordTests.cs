using System;
using LogonSessionManagement.Events;
using Xunit;

namespace Security.Tests.LogonSessionManagementTests
{
    public class EventLogRecordTests
    {
        [Fact]
        public void ParseReadsASerializedLogonRecord()
        {
            string line = "TW~260101T120000Z#TWn~5F5E1000#Rn~1A#EID~4624#ET~8#EC~12544#ES~Security#comp~PC1#"
                + "user_sid~S-1-5-18#user_name~alice#user_domain~CORP#%%3~(0x0,0x3E7)#%%1~a^007Eb#IpAddress~10.1.2.3#";

            EventLogRecord record = EventLogRecord.Parse(line, true);

            Assert.Equal(4624u, record.EventID);
            Assert.Equal(1600000000u, record.TimeWritten);
            Assert.Equal(record.TimeWritten, record.TimeGenereted);
            Assert.Equal(26, record.RecordNumber);
            Assert.Equal((ushort)8, record.EventType);
            Assert.Equal((ushort)12544, record.EventCategory);
            Assert.Equal("Security", record.EventSource);
            Assert.Equal("PC1", record.Computer);
            Assert.Equal(new[] { "S-1-5-18", "alice", "CORP" }, new[] { record.Sid, record.UserName, record.UserDomain });
            Assert.Equal(new[] { "a~b", "", "(0x0,0x3E7)" }, record.Strings);
            Assert.True(record.TryGetUnknownData("IpAddress", out string ip));
            Assert.Equal("10.1.2.3", ip);
            Assert.False(EventLogRecord.Parse(line).TryGetUnknownData("IpAddress", out _));
        }

        [Theory]
        [InlineData("EID~logon#")]
        [InlineData("%%x~value#")]
        public void ParseRejectsAMalformedLine(string line)
        {
            Assert.Throws<FormatException>(() => EventLogRecord.Parse(line));
        }

        [Fact]
        public void NewFormatReadsNamedFieldsAndRejectsAFieldWithoutValue()
        {
            NewEventLogRecord record = NewEventLogRecord.Parse("EventID~4634#TimeWritten~1A#UserName~CORP\\bob#%%1~S-1-5-21#%%2~bob#");

            Assert.Equal(4634u, record.EventID);
            Assert.Equal(26u, record.TimeWritten);
            Assert.Equal("CORP", record.UserDomain);
            Assert.Equal("bob", record.UserName);
            Assert.Equal(new[] { "S-1-5-21", "bob" }, record.Strings);
            Assert.Throws<IndexOutOfRangeException>(() => NewEventLogRecord.Parse("EventID~4634#broken#"));
        }
    }
}

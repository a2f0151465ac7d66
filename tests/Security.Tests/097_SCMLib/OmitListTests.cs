extern alias SCMLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SCMLib::SCMLib.DatabaseManagement;
using SCMLib::SCMLib.Omits;
using SCMLib::SCMLib.ServerSessions;
using SCMLib::SCMLib.ServerSessions.Listeners;
using Xunit;

namespace Security.Tests.SCMLib
{
    public class OmitListTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "scm-omit-" + Guid.NewGuid().ToString("N"));
        readonly Errors errors = new Errors();

        class Errors : IErrorListener
        {
            public readonly List<Error> List = new List<Error>();
            public void Add(Error err) => List.Add(err);
        }

        public OmitListTests() => Directory.CreateDirectory(dir);
        public void Dispose() => Directory.Delete(dir, true);

        string Write(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        void AssertBadLineReported(string file)
        {
            Error err = Assert.Single(errors.List);
            Assert.Contains(file, err.Text);
            Assert.Contains(@"\q", err.Text);
        }

        [Fact]
        public void OmitCollectListMatchesServerClassAndPropertiesAndReportsBadLine()
        {
            string file = Write(OmitCollectList.OmitCollectListName,
                "# comment", "mo1, srv*, Win32_Service, Name, Spool*", @"*, bad\q, x", "*, db?, Win32_Share");
            var list = new OmitCollectList("mo1", OmitCollectList.ReadFile(file, errors));

            AssertBadLineReported(file);
            Assert.Equal(2, list.GetLines().Count);
            Assert.True(list.IsMatch("SRV01", "win32_service", new Dictionary<string, string> { { "Name", "Spooler" } }));
            Assert.False(list.IsMatch("SRV01", "Win32_Service", new Dictionary<string, string> { { "Name", "Dhcp" } }));
            Assert.False(list.IsMatch("SRV01", "Win32_Service"));
            Assert.True(list.IsMatch("db1", "Win32_Share"));
            Assert.False(list.IsMatch("db12", "Win32_Share"));
        }

        [Fact]
        public void CustomRegistryKeyListGivesKeysOfMatchingServers()
        {
            string file = Write(CustomRegistryKeyList.CustomRegistryKeysFileName,
                @"mo1, 10.0.0.*, HKLM\\SOFTWARE\\A", @"mo1, *, HKLM\\SOFTWARE\\B", @"mo\q, *, K", @"mo2, *, C");
            var list = new CustomRegistryKeyList("mo1", CustomRegistryKeyList.ReadFile(file, errors));

            AssertBadLineReported(file);
            Assert.Equal(new[] { @"HKLM\SOFTWARE\A", @"HKLM\SOFTWARE\B" }, list.GetRegistryKeys("10.0.0.5"));
            Assert.Equal(new[] { @"HKLM\SOFTWARE\B" }, list.GetRegistryKeys("192.168.1.1"));
        }

        [Fact]
        public void OmitRecordOrDetailsDropsRecordOrOnlyMatchingDetails()
        {
            string file = Write(OmitRecordOrDetails.OmitReportListName,
                @"mo1, alice, srv1, Win32_Service, *Spooler*, StartMode", @"mo1, \q, *, *, *, *",
                @"mo1, bob, srv1, Win32_Service, *Spooler*, *");
            var omit = new OmitRecordOrDetails(OmitRecordOrDetails.ReadFile(file, errors), "mo1");
            var record = new ScEvent { ObjectType = "Win32_Service", ObjectPath = @"srv1\Services\Spooler" };
            record.Details.Add(new PropertyNameChange { Name = "StartMode" });
            record.Details.Add(new PropertyNameChange { Name = "PathName" });

            AssertBadLineReported(file);
            Assert.False(omit.IsActivityRecordOmit(record, "srv1", "alice", out var omitted));
            Assert.Equal("StartMode", omitted.Cast<PropertyNameChange>().Single().Name);
            Assert.True(omit.IsActivityRecordOmit(record, "srv1", "bob", out omitted));
            Assert.False(omit.IsActivityRecordOmit(record, "srv2", "bob", out omitted));
            Assert.Null(omitted);
        }
    }
}

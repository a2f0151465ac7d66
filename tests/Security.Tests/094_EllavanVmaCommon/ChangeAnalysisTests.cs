using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ellavan.Common.Compression;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using PrivaLio.DataBase;
using PrivaLio.DataBase.CRVM;
using Xunit;

namespace Security.Tests.VmaCommon
{
    /// <summary>
    /// Snapshot records are "id\path\type\name=value..." (CRVMConstants), sorted by id, after
    /// "#name=value" meta lines, UTF-16 in a one-entry archive; events files hold the collector's
    /// "[Type;name=value;..." lines.
    /// </summary>
    [Collection("VMA omits")]
    public class ChangeAnalysisTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "vma-" + Guid.NewGuid().ToString("N"));

        public ChangeAnalysisTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            OmitStoreHelper.omitRecords.Clear();
            Directory.Delete(dir, true);
        }

        static void WriteArchive(string file, string entry, string text, Encoding encoding)
        {
            using (var zip = new ZipArchiveStream(file, CompressionMode.Create, true))
            {
                zip.PutNextEntry(new ZipArchiveEntry(entry, false));
                byte[] bytes = encoding.GetPreamble().Concat(encoding.GetBytes(text)).ToArray();
                zip.Write(bytes, 0, bytes.Length);
            }
        }

        string Snapshot(string time, params string[] records)
        {
            string file = Path.Combine(dir, time + ".crvm");
            string text = string.Join("\r\n", new[] { "#version=1", "#target=vc01" }.Concat(records)) + "\r\n";
            WriteArchive(file, time, text, Encoding.Unicode);
            return file;
        }

        static string Vm(string id, string name, string memory)
        {
            return $"{id}\\dc/vm/{name}\\VirtualMachine\\name={name}\\memoryMB={memory}";
        }

        CRVMChanges Compare(string previous, string current, AuditTargetsHolder targets = null)
        {
            // The properties list names what is reported: "type.ObjectType.Property" lines.
            File.WriteAllText(Path.Combine(dir, Prospector.PropertiesListFile), "string.VirtualMachine.*\r\n");
            var handler = new CRVMObjectHandler(false, dir, dir);
            return new SnapshotsComparer("plan", "vc01", targets ?? new AuditTargetsHolder(), CancellationToken.None)
                .Compare(null, null, handler, previous, current);
        }

        static CRVMChangeElem Change(CRVMChanges changes, string path)
        {
            return changes.changes.Cast<CRVMChangeElem>().Single(c => c.strObjectPath == path);
        }

        static string Detail(CRVMChangeElem change, string name, bool newValue)
        {
            var detail = change.arrDetails.Cast<CRVMChangeDetails>().Single(d => d.strPropName == name);
            return newValue ? detail.strNewVal : detail.strOldVal;
        }

        /// <summary>
        /// The current snapshot's events file, named as the collector leaves it
        /// ("snapshot.seconds.lastTicks.lastKey.evt"), holding one collector line per event.
        /// </summary>
        void Events(string snapshot, DateTime last, params string[] lines)
        {
            string file = snapshot + ".60." + last.Ticks + ".7.evt";
            WriteArchive(file, Path.GetFileNameWithoutExtension(snapshot), string.Join("\r\n", lines) + "\r\n", new UTF8Encoding(false));
        }

        static string EventLine(int key, DateTime time, string user, string objectName)
        {
            return $"[Event;key={key};createdTime={time:yyyy-MM-ddTHH:mm:ss.fffffffZ};userName={user};{ELEntry.EL_OBJNAME}={objectName}";
        }

        (string, string) WebServerResized()
        {
            string previous = Snapshot("2026-03-01-00-00-00", Vm("vm-1", "web01", "1024"), Vm("vm-2", "db01", "2048"));
            string current = Snapshot("2026-03-02-00-00-00", Vm("vm-1", "web01", "4096"), Vm("vm-3", "app01", "512"));
            DateTime at = new DateTime(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc);
            Events(current, at.AddHours(1), EventLine(6, at.AddHours(-1), "VSPHERE\\ops", "vm-9"), EventLine(7, at, "VSPHERE\\admin", "vm-1"),
                EventLine(8, at.AddHours(2), "VSPHERE\\late", "vm-1"));
            return (previous, current);
        }

        [Fact]
        public void EventsNameWhoMadeEachChangeAndWhen()
        {
            (string previous, string current) = WebServerResized();

            CRVMChanges changes = Compare(previous, current);

            // The event for vm-1 within the snapshot's events window names the actor; the one
            // after the last collected event and the one for another object do not.
            CRVMChangeElem modified = Change(changes, "dc/vm/web01");
            Assert.Equal("VSPHERE\\admin", modified.who);
            Assert.Equal(new DateTime(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc), modified.when);
            Assert.True(string.IsNullOrEmpty(Change(changes, "dc/vm/app01").who));
        }

        [Fact]
        public void OmitRulesDropMatchingChanges()
        {
            (string previous, string current) = WebServerResized();
            // Plan, who, server, object type, path, property, value; "*" stops at a slash or
            // backslash, "\\" is a backslash.
            OmitStoreHelper.AddRecord("plan", @"VSPHERE\\*", "vc01", "VirtualMachine", "dc/vm/web*", "memory*", "*", true);

            CRVMChanges changes = Compare(previous, current);

            Assert.DoesNotContain(changes.changes.Cast<CRVMChangeElem>(), c => c.strObjectPath == "dc/vm/web01");
            Assert.Equal((1L, 1L, 0L), (changes.added, changes.removed, changes.modified));
        }

        [Fact]
        public void ComparesSnapshotsIntoAddedRemovedAndModifiedObjects()
        {
            string previous = Snapshot("2026-03-01-00-00-00", Vm("vm-1", "web01", "1024"), Vm("vm-2", "db01", "2048"));
            string current = Snapshot("2026-03-02-00-00-00", Vm("vm-1", "web01", "4096"), Vm("vm-3", "app01", "512"));

            CRVMChanges changes = Compare(previous, current);

            Assert.Equal((1L, 1L, 1L), (changes.added, changes.removed, changes.modified));
            CRVMChangeElem modified = Change(changes, "dc/vm/web01");
            Assert.Equal(ChangeType.ctModify, modified.ctChangeType);
            Assert.Equal(("1024", "4096"), (Detail(modified, "memoryMB", false), Detail(modified, "memoryMB", true)));
            CRVMChangeElem added = Change(changes, "dc/vm/app01");
            Assert.Equal(ChangeType.ctAdd, added.ctChangeType);
            Assert.Equal(ChangeType.ctRemove, Change(changes, "dc/vm/db01").ctChangeType);
        }
    }
}

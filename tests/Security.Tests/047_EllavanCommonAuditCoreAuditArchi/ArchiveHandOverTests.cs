using System;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Storages;
using Security.Tests.AuditArchive;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.AuditArchiveStorages
{
    [Collection("AuditCore store")]
    public class ArchiveHandOverTests : StoreFolderTest
    {
        [Fact]
        public void ABufferedRecordIsHandedToTheArchiveWriterAndLeavesTheBuffer()
        {
            string buffers = Path.Combine(Dir, "buffers");
            string name = "Task_" + Guid.NewGuid();
            var errors = new ErrorList();

            using (var manager = new NodeFileStorageManager(buffers, name, errors, ".buf"))
            using (IACNode record = ActivityRecordNodeBuilderTests.Build(ActivityRecordNodeBuilderTests.MakeRecord()))
                manager.CreateStorage().AddItem(record);

            // As after a restart: the buffer is an old storage, drained into the archive and removed.
            IAuditArchiveAdvancedWriter writer = AuditArchiveWriterFactory.GetInstance();
            string rid;
            using (var manager = new NodeFileStorageManager(buffers, name, errors, ".buf"))
            {
                IDataStorage<IACNode> storage = manager.GetOldStorage().Single();
                using (IACNode record = storage.GetItems().Single())
                    rid = writer.PutOneRecord(record);
                manager.RemoveOldStorage(storage);
            }

            string stored = File.ReadAllLines(Path.Combine(Dir, "AuditArchive.log")).Single();
            Assert.Contains(rid, stored);
            Assert.Contains(@"CORP\Users\jsmith", stored);
            Assert.Empty(Directory.GetFiles(buffers));
            Assert.Empty(errors.Errors);
        }
    }
}

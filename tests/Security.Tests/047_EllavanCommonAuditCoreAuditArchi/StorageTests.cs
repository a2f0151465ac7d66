using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Storages;
using Xunit;

namespace Security.Tests.AuditArchiveStorages
{
    sealed class ErrorList : IErrorHandler
    {
        public readonly List<Exception> Errors = new List<Exception>();

        public void HandleReadError(Exception ex) => Errors.Add(ex);

        public void HandleOpenStorageError(Exception ex) => Errors.Add(ex);
    }

    public class StorageTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "archive-buffers-" + Guid.NewGuid().ToString("N"));
        readonly string name = "Buffer" + Guid.NewGuid().ToString("N");
        readonly ErrorList errors = new ErrorList();

        public void Dispose() => Directory.Delete(dir, true);

        static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

        [Fact]
        public void PutsRecordsReadsThemBackInOrderAndRemovesTheBuffer()
        {
            using (var manager = new ByteStorageManager(dir, name, false, errors))
            {
                IDataStorage<byte[]> storage = manager.CreateStorage();
                storage.AddItems(new[] { Bytes("one"), Bytes("two\nlines") });
                storage.AddItem(Bytes("three"));

                IDataStorage<byte[]> buffered = manager.GetNewStorage().Single();
                Assert.Equal(new[] { "one", "two\nlines", "three" }, buffered.GetItems().Select(Encoding.UTF8.GetString).ToArray());

                Assert.True(manager.RemoveNewStorage(buffered));
                Assert.Empty(Directory.GetFiles(dir));
            }
            Assert.Empty(errors.Errors);
        }

        [Fact]
        public void LeftoversGoToTheManagerHoldingTheMutexAndResumeAfterWhatWasTaken()
        {
            using (var first = new ByteStorageManager(dir, name, false, errors))
            {
                first.CreateStorage().AddItems(new[] { Bytes("taken"), Bytes("left") });
                IDataStorage<byte[]> storage = first.GetNewStorage().Single();
                Assert.Equal("taken", Encoding.UTF8.GetString(storage.GetItems().First()));
                storage.UpdateFile();
            }

            using (var restarted = new ByteStorageManager(dir, name, false, errors))
            {
                IDataStorage<byte[]> leftover = restarted.GetOldStorage().Single();
                Assert.Equal(new[] { "left" }, leftover.GetItems().Select(Encoding.UTF8.GetString).ToArray());

                // A second writer of the same name while the first holds the mutex: it takes no
                // leftovers, and its new buffer gets the next free number.
                using (var second = new ByteStorageManager(dir, name, false, errors))
                {
                    Assert.Empty(second.GetOldStorage());
                    second.CreateStorage().AddItem(Bytes("x"));
                    Assert.Equal(new[] { name + "_0_0.audit", name + "_1_0.audit" },
                        Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f).ToArray());
                }
            }
        }

        static IACNode Node(string name)
        {
            IACNode node = ACNodeFactory.CreateNode(name, "ActivityRecord");
            node.SetAttribute("Who", name);
            return node;
        }

        [Fact]
        public void NodeBufferResumesFromTheOffsetItsNameCarries()
        {
            using (var manager = new NodeFileStorageManager(dir, name, errors, ".buf"))
            using (IACNode a = Node("A"))
            using (IACNode b = Node("B"))
            {
                IDataStorage<IACNode> storage = manager.CreateStorage();
                storage.AddItems(new[] { a, b });
                using (IACNode taken = storage.GetItems().First())
                    Assert.Equal("A", taken.GetAttributeString("Who"));
                storage.UpdateFile();
            }

            Assert.Matches(@"^0_[1-9]\d*_\.buf\.buf$", Path.GetFileName(Directory.GetFiles(dir).Single()));
            using (var manager = new NodeFileStorageManager(dir, name, errors, ".buf"))
                Assert.Equal(new[] { "B" }, manager.GetOldStorage().Single().GetItems().Select(n => n.GetAttributeString("Who")).ToArray());
            Assert.Empty(errors.Errors);
        }

        [Fact]
        public void AnUnreadableLineGoesToTheErrorHandlerAndReadingGoesOn()
        {
            using (var manager = new NodeFileStorageManager(dir, name, errors, "nodes"))
            using (IACNode a = Node("A"))
            {
                IDataStorage<IACNode> storage = manager.CreateStorage();
                storage.AddItem(a);
                storage.Dispose();
                File.AppendAllText(Path.Combine(dir, "0_0_nodes.buf"), "not a node" + Environment.NewLine);
            }

            using (var manager = new NodeFileStorageManager(dir, name, errors, "nodes"))
            using (IACNode b = Node("B"))
            {
                IDataStorage<IACNode> storage = manager.GetOldStorage().Single();
                storage.AddItem(b);
                Assert.Equal(new[] { "A", "B" }, storage.GetItems().Select(n => n.GetAttributeString("Who")).ToArray());
            }
            Assert.Single(errors.Errors);
        }
    }
}

extern alias SCMLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;
using Ellavan.Common.AuditCore.AuditArchive.Storages;
using SCMLib::SCMLib.Streams.Util;
using Xunit;

namespace Security.Tests.SCMLib
{
    public class TwinStorageTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "scm-twin-" + Guid.NewGuid().ToString("N"));
        // The store keeps each item as a UTF-8 line, so the nodes go in as XML.
        readonly IACNodeSerializer ser = ACNodeFactory.MakeSerializer(NodeSerializationFormat.nsfXml);
        readonly IACNodeDeserializer deser = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.nsfXml);

        sealed class Errors : IErrorHandler
        {
            public void HandleReadError(Exception ex) => throw ex;
            public void HandleOpenStorageError(Exception ex) => throw ex;
        }

        public void Dispose()
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        TwinStorageManager Open() => new TwinStorageManager(dir, false, new Errors()) { AutoMoveItems = true, WriterChunkSize = 1 };

        string[] Names(IEnumerable<byte[]> items) =>
            items.SelectMany(b => deser.Deserialize(new MemoryStream(b), NodeDeSerializationOpts.None)).Select(n => n.Name).ToArray();

        [Fact]
        public void QueuedNodesOutliveARestartUntilConfirmed()
        {
            using (var store = Open())
                store.AddItems(new[] { "A", "B", "C" }.Select(n => ser.Serialize(ACNodeFactory.CreateNode(n), NodeSerializationOpts.None, true).GetData()).ToList());

            // Items read but not confirmed come back after a restart; confirmed ones are gone.
            using (var store = Open())
                Assert.Equal(new[] { "A", "B", "C" }, Names(store.GetItems(10)));

            using (var store = Open())
            {
                Assert.Equal(new[] { "A", "B", "C" }, Names(store.GetItems(10)));
                store.Update();
            }

            using (var store = Open())
                Assert.True(store.IsEmpty);
        }
    }
}

/*
 * Writes each batch of audit nodes to the archive as one bulk container, taking the writer from
 * the factory on the first Write. Flush does nothing because each Write already hands its whole
 * batch to the writer.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;
using SCMLib.Streams.Util;

namespace SCMLib.HostImpl.AuditArchive
{
    class ArchiveBulkOutput : IOutputConveyer<IEnumerable<IACNode>>
    {
        private IAuditArchiveGenericWriter writer;
        private void GetWriterIfNull()
        {
            if(writer == null)
                writer = AuditArchiveWriterFactory.GetInstance();
        }
        public void Write(IEnumerable<IACNode> a)
        {
            GetWriterIfNull();
            // The container is disposed after it has been passed to PutRecordsBulk.
            using (var records = writer.MakeRecordsBulkContainer())
            {
                foreach(var o in a)
                    records.AddChild(o);
                writer.PutRecordsBulk(records);
            }
        }
        public void Flush()
        {
        }
    }
}

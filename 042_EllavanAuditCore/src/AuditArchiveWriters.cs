using System;

namespace Ellavan.AuditCore
{
    /// <summary>
    /// What the programs keep of the archive writer: single and bulk puts and the bulk container.
    /// </summary>
    public interface IAuditArchiveGenericWriter
        : IAuditArchiveWriter, IAuditArchiveBulkWriter, IAuditArchiveBulkContainerFactory
    {
    } // interface IAuditArchiveGenericWriter

    /// <summary>
    /// The writer AuditArchiveWriterFactory hands out: the generic writer plus per-record results.
    /// </summary>
    public interface IAuditArchiveAdvancedWriter
        : IAuditArchiveGenericWriter, IAuditArchiveBulkWriterWithResult, IDisposable
    {
    } // interface IAuditArchiveAdvancedWriter
} // namespace Ellavan.AuditCore

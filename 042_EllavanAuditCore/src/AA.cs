/*
 * Public contracts for writing audit records to an archive: a single-record writer that returns a
 * string, bulk writers that take one IACNode holding many records, a factory for such containers,
 * and per-record results that can be looked up by child node name or listed together.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCore
{
    public class AuditArchiveHrCodes
    {
        /// <summary>
        /// Error code that BasicAuditArchiveWriterResult.Busy compares against a rejected record's
        /// ErrorCode attribute.
        /// </summary>
        public const int EC_AUDITARCHIVE_BUSY = -2147219709;
    } // class AuditArchiveHrCodes

    public interface IAuditArchiveWriter 
    {
        string PutOneRecord(IACNode node_record);
    } // interface IAuditArchiveWriter

    public interface IAuditArchiveBulkWriter
    {
        void PutRecordsBulk(IACNode records_containing_node);
    } // interface IAuditArchiveBulkWriter

    public interface IAuditArchiveWriterResult 
    {
        string      NodeName { get; }
        void        Check();
        bool        Accepted { get; }
        bool        Busy { get; }
        string      RecordId { get; }
    } // interface IAuditArchiveWriterResult

    /// <summary>
    /// Disposable because the implementation holds its own cloned result node.
    /// </summary>
    public interface IAuditArchiveWriterResults : IDisposable
    {
        IAuditArchiveWriterResult       GetResultByNodeName(string node_name);
        System.Collections.Generic.IList<IAuditArchiveWriterResult>  All { get; }
    } // interface IAuditArchiveWriterResults

    public interface IAuditArchiveBulkWriterWithResult
    {
        IAuditArchiveWriterResults PutRecordsBulkWithResult(IACNode records_containing_node);
    } // interface IAuditArchiveBulkWriterWithResult

    public interface IAuditArchiveBulkContainerFactory
    {
        IACNode MakeRecordsBulkContainer();
    } // interface IAuditArchiveBulkContainerFactory

} // namespace Ellavan.AuditCore

/*
 * Adapts the result node from a put-records call to the public result interfaces.
 * BasicAuditArchiveWriterResults clones the whole node tree when it is built and owns that clone
 * until Dispose. Each BasicAuditArchiveWriterResult wraps one child node and reads its attributes
 * on every property access rather than caching them. Accepted means the PutRecordResult attribute
 * equals "Accepted"; Busy and Check read ErrorCode only when it does not.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ellavan.AuditCore.Internal.AuditArchive
{
    class BasicAuditArchiveWriterResult
        : IAuditArchiveWriterResult
    {
        public BasicAuditArchiveWriterResult(IACNode result)
        {
            node_result = result;
        } // BasicAuditArchiveWriterResult.BasicAuditArchiveWriterResult

        public virtual string NodeName { get { return node_result.Name; } }

        public virtual void Check()
        {
            if (!node_result.GetAttributeString(c_attrPutRecordResult).Equals(c_valResultAccepted))
            {
                // The converted code is discarded, so whatever Check does for a rejected record
                // comes from the conversion to Hrx.
                _ = (Hrx)node_result.GetAttributeInt32(c_attrErrorCode);
            }//if
        } // BasicAuditArchiveWriterResult.Check

        public virtual bool Accepted { get { return node_result.GetAttributeString(c_attrPutRecordResult).Equals(c_valResultAccepted); } }

        /// <summary>
        /// Short-circuit: ErrorCode is never read for an accepted record.
        /// </summary>
        public virtual bool Busy { get { return !Accepted && node_result.GetAttributeInt32(c_attrErrorCode) == AuditArchiveHrCodes.EC_AUDITARCHIVE_BUSY; } }

        public virtual string RecordId { get { return node_result.GetAttributeString(c_attrRecordId); } }

        const string c_attrPutRecordResult  = "PutRecordResult";
        const string c_attrErrorCode        = "ErrorCode";
        const string c_attrRecordId         = "RID";
        const string c_valResultAccepted    = "Accepted";

        IACNode node_result;
    } // class BasicAuditArchiveWriterResult

    class BasicAuditArchiveWriterResults
        : IAuditArchiveWriterResults
    {
        public BasicAuditArchiveWriterResults(IACNode result)
        {
            // Deep clone (true), so this object holds its own copy of the tree; Dispose releases
            // that copy and never the caller's node.
            node_result = result.CloneNode(true);
        } // BasicAuditArchiveWriterResults.BasicAuditArchiveWriterResults

        /// <summary>
        /// Builds a new wrapper on every call; the child is found now, but its attributes are read
        /// only when properties are accessed.
        /// </summary>
        public virtual IAuditArchiveWriterResult GetResultByNodeName(string node_name)
        {
            return new BasicAuditArchiveWriterResult(
                node_result.GetChildByName(node_name)
                );
        } // BasicAuditArchiveWriterResults.GetResultByNodeName

        public virtual System.Collections.Generic.IList<IAuditArchiveWriterResult> All
        {
            get
            {
                // Built on first access and cached, so later calls return the same list, with one
                // wrapper per child in index order; zero children gives an empty list.
                if (childs == null)
                {
                    uint    childcnt = node_result.ChildCount;
                    childs = new System.Collections.Generic.List<IAuditArchiveWriterResult>();

                    for (uint n = 0; n != childcnt; n++)
                    {
                        childs.Add(
                            new BasicAuditArchiveWriterResult(
                                node_result.GetChildByIndex(n)
                                )
                            );
                    } // for
                } // if

                return childs;
            }
        } // BasicAuditArchiveWriterResults.All

        public virtual void Dispose()
        {
            node_result.Dispose();
        } // BasicAuditArchiveWriterResults.Dispose

        IACNode             node_result;
        IList<IAuditArchiveWriterResult>    childs;

    } // class BasicAuditArchiveWriterResults

} // namespace Ellavan.AuditCore.Internal.AuditArchive

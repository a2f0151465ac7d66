/*
 * Wraps a native audit archive writer so managed callers can submit records, all through the
 * single native call IACAuditArchiveWriter_PutRecords. The input node's type selects the mode: a
 * single record, a "PutRecordsBulk" container from MakeRecordsBulkContainer, or that container
 * retyped to ask for per-record results. Each call reads a native reply node and turns its result
 * attributes into exceptions or return values. The writer handle and a library init reference are
 * held for the object's lifetime and released together, once.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.AuditCore.Internal.AuditArchive
{
	#region Audit Archive Writer Net Wrap

	internal class CAuditArchiveWriterNetWrap : IAuditArchiveAdvancedWriter, IAuditArchiveBulkContainerFactory
	{
		// CTOR data

		public CAuditArchiveWriterNetWrap(ComponentBaseHandle hdlAuditArchiveWriter)
		{
			m_hdlCLInit = ComponentsLib.GetInitReference();
			// Duplicates the caller's handle so this wrapper holds its own copy to dispose.
			m_hdlAuditArchiveWriter = hdlAuditArchiveWriter.Duplicate();
		}

		#region IDisposable

		~CAuditArchiveWriterNetWrap()
		{
			Dispose(false);
		}

		public virtual void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool bDisposing)
		{
			// bDisposing is not consulted, so the Dispose and finalizer paths release the same
			// handles, and the flag makes any later call a no-op.
			if (!m_bDisposed)
			{
				m_hdlAuditArchiveWriter.Dispose();
				m_hdlCLInit.Dispose();
				m_bDisposed = true;
			}
		}

		#endregion IDisposable

		#region IAuditArchiveWriter

		public virtual string PutOneRecord(IACNode node_record)
		{
			// A bulk container is rejected here with E_INVALIDARG and must go through
			// PutRecordsBulk instead.
			if (node_record.NodeType.Equals(c_putRecordsBulkContainingNodeType))
				Hrx.ThrowExceptionFromCode(Hrx.E_INVALIDARG);

			ACNodeHandle hdlNodePtr;
			Hrx nHRes = (Hrx)AuditArchiveAPI.NativeMethods.IACAuditArchiveWriter_PutRecords(
				GetHandle(),
				NodeUtils.GetHandle(node_record),
				out hdlNodePtr
			);
			Hrx.ThrowExceptionFromCode(nHRes);
			using (IACNode pNode = ACNodeFactory.MakeNodeWrap(hdlNodePtr, true))
			{
				string rc = pNode.GetAttributeString(c_attrPutRecordResult);
				// A Busy result is reported as E_NOTIMPL, and any result other than Accepted
				// throws the reply's ErrorCode. Only Accepted returns the RID attribute.
				if (rc.Equals(c_valResultBusy))
					Hrx.ThrowExceptionFromCode(Hrx.E_NOTIMPL);
				else if (!rc.Equals(c_valResultAccepted))
					Hrx.ThrowExceptionFromCode((Hrx)pNode.GetAttributeInt32(c_attrErrorCode));
				return pNode.GetAttributeString(c_attrRecordId);
			}
		}

		public virtual IACNode MakeRecordsBulkContainer()
		{
			IACNode pNode = ACNodeFactory.CreateNode();
			pNode.NodeType = c_putRecordsBulkContainingNodeType;
			return pNode;
		}

		public virtual void PutRecordsBulk(IACNode records_containing_node)
		{
			if (!records_containing_node.NodeType.Equals(c_putRecordsBulkContainingNodeType))
				Hrx.ThrowExceptionFromCode(Hrx.E_INVALIDARG);

			ACNodeHandle hdlNodePtr;
			Hrx nHRes = (Hrx)AuditArchiveAPI.NativeMethods.IACAuditArchiveWriter_PutRecords(
				GetHandle(),
				NodeUtils.GetHandle(records_containing_node),
				out hdlNodePtr
			);
			Hrx.ThrowExceptionFromCode(nHRes);
			using (IACNode pNode = ACNodeFactory.MakeNodeWrap(hdlNodePtr, true))
			{
				if (!pNode.GetAttributeString(c_attrPutRecordResult).Equals(c_valResultAccepted))
					Hrx.ThrowExceptionFromCode((Hrx)pNode.GetAttributeInt32(c_attrErrorCode));
			}
		}

		public virtual IAuditArchiveWriterResults PutRecordsBulkWithResult(IACNode records_containing_node)
		{
			if (!records_containing_node.NodeType.Equals(c_putRecordsBulkContainingNodeType))
				Hrx.ThrowExceptionFromCode(Hrx.E_INVALIDARG);
			// Retypes the caller's node in place before the native call, so the node stays changed
			// after this method returns.
			records_containing_node.SetType(c_putRecordsBulkWithResultContainingNodeType);
			ACNodeHandle hdlNodePtr;
			Hrx nHRes = (Hrx)AuditArchiveAPI.NativeMethods.IACAuditArchiveWriter_PutRecords(
				GetHandle(),
				NodeUtils.GetHandle(records_containing_node),
				out hdlNodePtr
			);

			Hrx.ThrowExceptionFromCode(nHRes);
			// The reply node is not disposed here, because ownership passes to the results object.
			return new BasicAuditArchiveWriterResults(ACNodeFactory.MakeNodeWrap(hdlNodePtr, true));
		}

		#endregion IAuditArchiveWriter

		#region Utilities

		private ComponentBaseHandle GetHandle()
		{
			return m_hdlAuditArchiveWriter;
		}

		#endregion Utilities

		// Data Members -- helpers
		private const string c_putRecordsBulkContainingNodeType = "PutRecordsBulk";
		private const string c_putRecordsBulkWithResultContainingNodeType = "PutRecordsBulkWithResult";
		private const string c_attrPutRecordResult               = "PutRecordResult";
		private const string   c_valResultAccepted                 = "Accepted";
		private const string   c_valResultBusy                     = "Busy";
		private const string c_attrErrorCode                     = "ErrorCode";
		private const string c_attrRecordId                      = "RID";
		// Data Members
		private bool m_bDisposed;
		private CompLibInitHandle m_hdlCLInit;
		private ComponentBaseHandle m_hdlAuditArchiveWriter;
	}

	#endregion Audit Archive Writer Net Wrap
}

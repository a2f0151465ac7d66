/*
 * Buffers activity record nodes, flushes those buffers, and processes records into an archive
 * writer.
 */
using Ellavan.AuditCore;

namespace Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces {
	public interface IChangeProcessor {
		void AddActivityRecord(IACNode activityRecord);

		void FlushBuffers();

		void ProcessActivityRecords(IAuditArchiveGenericWriter auditArchiveWriter);
	}
}

/*
 * P/Invoke entry point into AuditArchiveWriter.dll that puts records through a component handle.
 * It returns an Int32 status and hands back a result node handle through an out parameter.
 */
using System;
using System.Runtime.InteropServices;

namespace Ellavan.AuditCore.Internal.AuditArchive
{
    static class AuditArchiveAPI
    {
        internal static class NativeMethods
        {
            [DllImport(
                "AuditArchiveWriter.dll",
                CharSet = CharSet.Unicode)]
            public static extern Int32  IACAuditArchiveWriter_PutRecords(
                ComponentBaseHandle     hAuditArchiveWriter,
                ACNodeHandle            pNodeRecordToPut,
                out ACNodeHandle        ppNodePutRecordResult
                );
        } // class NativeMethods

    } // class AuditArchiveAPI

} // namespace Ellavan.AuditCore.Internal.AuditArchive

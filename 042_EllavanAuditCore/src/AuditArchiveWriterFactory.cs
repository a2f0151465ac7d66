/*
 * Lazily creates one process-wide audit archive writer and returns that same instance to every
 * caller. GetInstance reads the cached field without locking and takes s_lock only while it is
 * null. InitializeInstance runs only under that lock; it looks up the named component and wraps
 * it.
 */
using System;

namespace Ellavan.AuditCore
{
    public class AuditArchiveWriterFactory
    {
        static object s_lock = new object();
        static IAuditArchiveAdvancedWriter  s_auditArchiveWriter = null;

        public static IAuditArchiveAdvancedWriter GetInstance()
        {
            // Copy the field to a local so the null check and the return use the same read.
            IAuditArchiveAdvancedWriter     auditArchiveWriter = s_auditArchiveWriter;

            if (auditArchiveWriter == null)
            {
                lock (s_lock)
                {
                    // Re-read under the lock, since another thread may have finished initializing
                    // after the unlocked check; ?? keeps a second instance from being built.
                    auditArchiveWriter = s_auditArchiveWriter ?? InitializeInstance();
                }
            } // if

            return auditArchiveWriter;
        } // AuditArchiveWriterFactory.GetInstance

        static IAuditArchiveAdvancedWriter InitializeInstance()
        {
            IAuditArchiveAdvancedWriter     auditArchiveWriter;

            using (Internal.ComponentsLib.Initialize())
            {
                using (Internal.ComponentBaseHandle auditArchiveWriter_base =
                    Internal.ComponentsLib.GetNamedInstance(s_csAuditArchiveWriterInstanceName, s_guidAuditArchiveWriterIId)
                    )
                {
                    auditArchiveWriter = new Internal.AuditArchive.CAuditArchiveWriterNetWrap(auditArchiveWriter_base);
                } // using (Internal.ComponentBaseHandle ...

                // Set only after wrapping succeeds, so a throw above leaves the field null and the
                // next GetInstance call tries again.
                s_auditArchiveWriter = auditArchiveWriter;
            } // using (AuditCore.Internal.ComponentsLib.Initialize())

            return auditArchiveWriter;
        } // AuditArchiveWriterFactory.InitializeInstance

        static readonly string          s_csAuditArchiveWriterInstanceName = "AuditArchive.Writer";
        static readonly Guid            s_guidAuditArchiveWriterIId        = new Guid("{AE887DFB-D92E-4EE0-A392-1D2531837592}");
    } // class AuditArchiveWriterFactory
} // namespace Ellavan.AuditCore

/*
 * Under one static lock, initializes the component library and creates a named instance for a
 * fixed class identifier, then disposes both without calling any member of the instance.
 */
using System;
using Ellavan.AuditCore.Internal;

namespace FSCRLib.Agent.Impl
{
    static class AclUpdater
    {
        private static readonly Guid CLSID_WSEngine = new Guid("{6CF0039B-922A-4F8D-A0FE-9F3A402B73B9}");
        private static readonly Object s_Locker = new Object();

        public static void Update()
        {
            lock (s_Locker)
            {
                using (ComponentsLib.Initialize())
                using (ComponentsLib.GetNamedInstance("CoEngine", CLSID_WSEngine))
                {
                    // Returning inside the using blocks still disposes the instance and then the
                    // library handle, in reverse order of creation, before the lock is released.
                    return;
                }
            }
        }
    }
}

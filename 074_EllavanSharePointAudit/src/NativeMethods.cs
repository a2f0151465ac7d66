/*
 * Declares the advapi32 EventActivityIdControl call, which gets or sets the thread's event
 * activity id.
 */
using System;
using System.Runtime.InteropServices;

namespace Ellavan.SharePoint.Audit
{
    internal class NativeMethods
    {
        [DllImport("advapi32.dll")]
        public static extern UInt32 EventActivityIdControl(UInt32 controlCode, ref Guid activityId);
    }
}

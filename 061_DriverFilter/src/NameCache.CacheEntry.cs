using System;
using System.Threading;

static partial class NameCache
{
    private sealed partial class CacheEntry
    {
        /// <summary>
        /// Looks the DOS name of the device up at once; an empty name is kept as empty.
        /// </summary>
        internal CacheEntry(string connectionPath)
        {
            scriptAccessLock = new ReaderWriterLock();
            scriptText = DeviceNameResolver.QueryDeviceName(connectionPath);
            scriptLoadingTime = DateTime.Now.ToFileTime();
        }
    }
}

using System;
using System.IO;
using Xunit;

namespace Security.Tests.AuditCore
{
    /// <summary>
    /// The native stand-in keeps the configuration store and the audit archive in the folder named
    /// by ELLAVAN_AUDITCORE_DIR; tests that use them share this collection and each gets a new folder.
    /// </summary>
    [CollectionDefinition("AuditCore store", DisableParallelization = true)]
    public class AuditCoreStoreCollection
    {
    }

    public abstract class StoreFolderTest : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "auditcore-" + Guid.NewGuid().ToString("N"));

        protected StoreFolderTest()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("ELLAVAN_AUDITCORE_DIR", Dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ELLAVAN_AUDITCORE_DIR", null);
            Directory.Delete(Dir, true);
        }
    }
}

/*
 * Provides registry key paths. The agent key is placed under Wow6432Node when the process is
 * 64-bit.
 */
namespace Ellavan.UAVR.Common.Helpers
{
    using System;

    public static class RegistryPaths
    {
        /// <summary>
        /// An 8-byte pointer size means a 64-bit process.
        /// </summary>
        private static readonly bool Is64BitArch = IntPtr.Size == 8;

        public const string ServerKey = @"SOFTWARE\Ellavan Auditor\User Activity Video Reporter";
        public static string AgentKey => Is64BitArch ? @"SOFTWARE\Wow6432Node\Ellavan Auditor\User Activity Video Reporter\Agent" : @"SOFTWARE\Ellavan Auditor\User Activity Video Reporter\Agent";
    }
}

/*
 * Exposes console settings: a membership database file name per forest, several store file names
 * and paths, and the supported agent versions.
 */
using System;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.Spa.Core.Audit
{
    public interface IConsoleConfiguration : ICommonConfiguration, ILockPolicy
	{
		string GetMembershipDatabaseFileName(string forestName);

        string SupportedAgentsFileName { get; }

        string SitCollectStatusFilename { get; }

        string ProviderStoreCacheDataPath { get; }
        /// <summary>
        /// Each supported agent entry is a range of versions rather than a single version.
        /// </summary>
        System.Collections.Generic.IEnumerable<Ellavan.Spa.Common.Range<Version>> SupportedAgents { get; }
    }
}

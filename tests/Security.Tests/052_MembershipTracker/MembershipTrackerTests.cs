using System;
using System.IO;
using System.Resources;
using MembershipTracker;
using MembershipTracker.Data;
using MembershipTracker.Legacy;
using Xunit;

namespace Security.Tests.MembershipTrackerTests
{
    public class MembershipTrackerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "mt-" + Guid.NewGuid().ToString("N"));

        public MembershipTrackerTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        // The tracker opens its SQLite file at once (through the machine's libsqlite3), then stops
        // at the schema, which comes from the part's resources under a hidden name.
        [Fact]
        public void TrackerCreatesItsDatabaseFileThenStopsAtTheHiddenSchema()
        {
            string db = Path.Combine(dir, "membership.db");

            Assert.Throws<MissingManifestResourceException>(() => MembershipTrackerCoreFactory.GetAuditingDomainMembershipTracker("corp.example", db));

            Assert.True(File.Exists(db));
        }

        // The old-format store's connection-string keys are hidden strings, so its first read stops
        // at SQLite's "Data Source cannot be empty"; the upgrade reports that as false.
        [Fact]
        public void LegacyStoreOpensOnFirstReadAndStopsAtTheHiddenConnectionStringKeys()
        {
            string old = Path.Combine(dir, "old.db");
            var legacy = LegacyMembershipTrackerCoreFactory.GetLegacyMembershipTracker(old);
            Assert.False(File.Exists(old));

            Assert.Throws<ArgumentException>(() => legacy.GetMembership(new User("bob", "S-1-5-21-1", "CORP")));
            Assert.False(MembershipUpgrader.TryUpgrade(old, Path.Combine(dir, "new.db")));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library;
using Ellavan.SQLA.Library.ChangeBuilder;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Library.SQLSnapshot;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;
using Ellavan.SQLA.Library.SQLSnapshot.Common;
using Ellavan.SQLA.Library.SQLSnapshot.Interfaces;
using Ellavan.SQLA.Library.SQLSnapshot.SQLDumper;
using Ellavan.SQLA.Library.TxtConfig;
using Xunit;

namespace Security.Tests.SQLALibrary
{
    public class SnapshotTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "sqla-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        static readonly string[] LoginColumns =
        {
            "name", "principal_id", "type_desc", "is_disabled", "create_date", "modify_date", "default_database_name",
            "default_language_name", "is_policy_checked", "is_expiration_checked", "password_hash"
        };

        static object[] Login(string name, string id)
        {
            return new object[] { name, id, "SQL_LOGIN", "0", "2020-01-02", "2020-01-03", "master", "us_english", "1", "0", "0x01" };
        }

        [Fact]
        public void CollectedDetailsAreWrittenToTheSnapshotWithoutTheOmittedOnes()
        {
            var server = new Server("SQL01");
            var repository = RowsRepository.Create(new Dictionary<string, DataTable>
            {
                // Credential columns are named by the hidden ids the collector reads them under.
                ["GetCredentials"] = RowsRepository.Table(new[] { "-49805617", "-49779800", "-49779788", "-49776675", "-49779810" },
                    new object[] { "backup", "65536", @"CORP\svc", "2021-05-06", "2021-05-06" }),
                ["GetLogins"] = RowsRepository.Table(LoginColumns, Login("app", "267"), Login("sa", "1")),
                ["GetLoginRoleMembers"] = RowsRepository.Table(new[] { "name" }, new object[] { "sysadmin" }),
            });
            Directory.CreateDirectory(dir);
            string omits = Path.Combine(dir, OmitStoreList.OmitStoreListName);
            File.WriteAllLines(omits, new[] { "# left out", @"SQL01\Logins\sa" });
            var saver = new DataSaver(server, dir);
            saver.StartSession();
            var dumper = new SqlDumper(saver);
            var tasks = new SnapshotTaskProvider(server, new[] { DetailsType.Credential, DetailsType.Login });
            var factory = new SnapshotObjectCollectorFactory(server, new OmitStoreList(omits), repository, CancellationToken.None);

            new ServerProcessor(server, factory, tasks, new ISnapshotDetailProcessor[] { dumper, tasks }, new EventWriter())
                .Process(2, CancellationToken.None);
            dumper.SortDump();

            string[] lines = Zipper.ReadFile(saver.SnapshotFullName).ToArray();
            Assert.Equal(2, lines.Length);
            Assert.StartsWith(@"SQL01-49779771backup#", lines[0]);
            Assert.Contains(@"credential_identity~CORP\svc#", lines[0]);
            Assert.StartsWith(@"SQL01\Logins\app#", lines[1]);
            Assert.Contains("roles~sysadmin#", lines[1]);
            Assert.EndsWith("objectClass~Login", lines[1]);
        }

        [Fact]
        public void FactoryRefusesADetailsTypeItDoesNotCollect()
        {
            var factory = new SnapshotObjectCollectorFactory(new Server("SQL01"), null, RowsRepository.Create(new Dictionary<string, DataTable>()), CancellationToken.None);

            Assert.Throws<InvalidOperationException>(() => factory.CreateServerObjectCollector(DetailsType.DB_Table));
            Assert.Throws<InvalidOperationException>(() => factory.CreateDatabaseObjectCollector(DetailsType.Login, "Sales"));
        }
    
        string Snapshot(string name, params LoginDetail[] logins)
        {
            var saver = new DataSaver(new Server("SQL01"), Path.Combine(dir, name));
            saver.StartSession();
            var dumper = new SqlDumper(saver);
            foreach (var login in logins)
                dumper.ProcessDetail(login);
            dumper.SortDump();
            return saver.SnapshotFullName;
        }

        static LoginDetail LoginAt(string name, string disabled)
        {
            return new LoginDetail { server = "SQL01", name = name, path = @"SQL01\Logins\" + name, is_disabled = disabled };
        }

        [Fact]
        public void TwoSnapshotsComparedGiveTheAddedRemovedAndChangedObjects()
        {
            string before = Snapshot("1", LoginAt("app", "0"), LoginAt("sa", "0"));
            string after = Snapshot("2", LoginAt("app", "1"), LoginAt("bob", "0"));

            var changes = new DdlChangesBuilder(before, after, CancellationToken.None)
                .MakeChanges(new List<Tuple<string, string>>(), null)
                .Select(c => c.Item2).OrderBy(c => c.strObjectPath).ToList();

            Assert.Equal(new[] { @"SQL01\Logins\app", @"SQL01\Logins\bob", @"SQL01\Logins\sa" }, changes.Select(c => c.strObjectPath));
            Assert.Equal(new[] { ChangeType.ctModify, ChangeType.ctAdd, ChangeType.ctRemove }, changes.Select(c => c.ctChangeType).ToArray());
            SQLChangeDetail disabled = Assert.Single(changes[0].arrDetails);
            Assert.Equal(("is_disabled", "0", "1"), (disabled.strPropName, disabled.strOldVal, disabled.strNewVal));
            Assert.Equal("Login", changes[1].strObjectType);
        }
}
}

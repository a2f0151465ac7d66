using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library;
using Ellavan.SQLA.Library.SQLSnapshot;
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
    }
}

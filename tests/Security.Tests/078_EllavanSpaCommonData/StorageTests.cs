using System;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common.Data;
using Xunit;

namespace Security.Tests.SpaCommonData
{
    public class StorageTests
    {
        private static readonly FileSystemObjectNameGenerator.FileParameters Template =
            new FileSystemObjectNameGenerator.FileParameters { Prefix = "events_", Extension = ".dat" };

        private static DataSetAccessorFactory Factory() => new DataSetAccessorFactory(new Version(1, 0), DataSetTests.Utf8);

        private static JsonObjectSerializer<SerializableKeyValuePair<string, int>> Serializer() =>
            new JsonObjectSerializer<SerializableKeyValuePair<string, int>>();

        private static string WriteDataSet(string folder, DateTime time, params int[] values)
        {
            string file = Path.Combine(folder, new FileSystemObjectNameGenerator { DateTimeFormat = "yyyyMMdd" }.GetFileName(Template, time));
            DataSetTests.Write(Factory().GetDataSet<SerializableKeyValuePair<string, int>>(file, false), values);
            return file;
        }

        // Each item is read while the enumeration is on: a zip storage closes its archive at the end.
        private static string[] ReadAll(IDataStorage<string, long> storage) =>
            storage.GetDataAccessors(Template, Serializer(), DataSetUtils.GetDefaultTextTraits())
                .Select(x => x.Key + ":" + string.Join(",", DataSetTests.Read(x.DataSetAccessor)))
                .OrderBy(x => x)
                .ToArray();

        [Fact]
        public void DirectoryStorageListsTheDataSetsThatFitTheTemplate()
        {
            using (var temp = new TempFolder())
            {
                var storage = new DirectoryDataStorage(temp.Combine("store"), Factory());
                storage.Create();
                WriteDataSet(storage.GetFolder(), new DateTime(2024, 1, 5), 1, 2);
                WriteDataSet(storage.GetFolder(), new DateTime(2024, 1, 6), 3);
                File.WriteAllText(Path.Combine(storage.GetFolder(), "other.dat"), "x");

                Assert.Equal(new[] { "events_20240105.dat:k1=1,k2=2", "events_20240106.dat:k3=3" }, ReadAll(storage));
            }
        }

        [Fact]
        public void CompressedStorageKeepsSeveralDataSetsInOneZip()
        {
            using (var temp = new TempFolder())
            {
                var storage = new CompressedDataStorage(temp.Combine("archive", "store.zip"), Factory());
                storage.Create();
                string first = WriteDataSet(temp.Path, new DateTime(2024, 1, 5), 1, 2);
                string second = WriteDataSet(temp.Path, new DateTime(2024, 1, 6), 3);

                storage.AddFileToStorage(first, true);
                storage.AddFileToStorage(second, false);

                Assert.False(File.Exists(first));
                Assert.True(File.Exists(second));
                Assert.Equal(new[] { "events_20240105.dat:k1=1,k2=2", "events_20240106.dat:k3=3" }, ReadAll(storage));
                var one = storage.GetDataAccessor("events_20240106.dat", Serializer(), DataSetUtils.GetDefaultTextTraits());
                Assert.True(one.DataSetAccessor.Exists);
                Assert.Equal(new[] { "k3=3" }, DataSetTests.Read(one.DataSetAccessor));
                Assert.Throws<ArgumentException>(() => storage.GetDataAccessor("missing.dat", Serializer(), DataSetUtils.GetDefaultTextTraits()));
            }
        }

        [Fact]
        public void MoveHelperMovesBothStorageKindsAndTheyStayReadable()
        {
            using (var temp = new TempFolder())
            {
                var folder = new DirectoryDataStorage(temp.Combine("work", "day"), Factory());
                folder.Create();
                WriteDataSet(folder.GetFolder(), new DateTime(2024, 1, 5), 7);
                var zip = new CompressedDataStorage(temp.Combine("work", "day.zip"), Factory());
                zip.Create();
                zip.AddFileToStorage(WriteDataSet(temp.Path, new DateTime(2024, 1, 6), 8), true);
                Directory.CreateDirectory(temp.Combine("archive"));

                var helper = new DataStorageMoveHelper(temp.Combine("archive"));
                folder.Accept(helper);
                helper.DestCustomName = "renamed.zip";
                zip.Accept(helper);

                Assert.Equal(temp.Combine("archive", "day"), folder.GetFolder());
                Assert.Equal(temp.Combine("archive", "renamed.zip"), zip.GetFileName());
                Assert.False(Directory.Exists(temp.Combine("work", "day")));
                Assert.Equal(new[] { "events_20240105.dat:k7=7" }, ReadAll(folder));
                Assert.Equal(new[] { "events_20240106.dat:k8=8" }, ReadAll(zip));
            }
        }

        [Fact]
        public void CompressHelperPacksADirectoryStorageIntoAZipBesideIt()
        {
            using (var temp = new TempFolder())
            {
                var folder = new DirectoryDataStorage(temp.Combine("day"), Factory());
                folder.Create();
                WriteDataSet(folder.GetFolder(), new DateTime(2024, 1, 5), 1, 2);

                string zipFile = new CompressDataHelper(".zip").Compress(folder);

                Assert.Equal(temp.Combine("day.zip"), zipFile);
                Assert.Equal(new[] { "events_20240105.dat:k1=1,k2=2" }, ReadAll(new CompressedDataStorage(zipFile, Factory())));
                Assert.Throws<InvalidOperationException>(() => new CompressDataHelper(".zip").Compress(folder));
            }
        }
    }
}

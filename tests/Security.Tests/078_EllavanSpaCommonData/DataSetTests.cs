using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ellavan.Spa.Common.Data;
using Xunit;

namespace Security.Tests.SpaCommonData
{
    public class DataSetTests
    {
        internal static readonly Encoding Utf8 = new UTF8Encoding(false);

        internal static void Write(IDataSetAccessor<SerializableKeyValuePair<string, int>> accessor, params int[] values)
        {
            using (var writer = accessor.Create())
                foreach (int value in values)
                    writer.AppendRecord(new SerializableKeyValuePair<string, int>("k" + value, value));
        }

        internal static List<string> Read<T>(IDataSetAccessor<SerializableKeyValuePair<string, T>> accessor)
        {
            var result = new List<string>();
            using (var reader = accessor.OpenReader())
                while (!reader.IsEof())
                {
                    var record = reader.GetNextRecord();
                    result.Add(record.Key + "=" + record.Value);
                }
            return result;
        }

        [Fact]
        public void RecordsAreReadBackInOrderAfterTheVersionHeader()
        {
            using (var temp = new TempFolder())
            {
                string file = temp.Combine("sub", "cache.dat");
                var factory = new DataSetAccessorFactory(new Version(2, 1, 0, 5), Utf8);
                var accessor = factory.GetDataSet<SerializableKeyValuePair<string, int>>(file, false);

                Write(accessor, 3, 1, 2);

                Assert.True(accessor.Exists);
                Assert.Equal(new[] { "k3=3", "k1=1", "k2=2" }, Read(accessor));
                string[] lines = File.ReadAllLines(file);
                Assert.Equal("{\"Version\":\"2.1.0.5\"}", lines[0]);
                Assert.Equal(4, lines.Length);
            }
        }

        [Fact]
        public void AFileOfAnotherVersionIsRefused()
        {
            using (var temp = new TempFolder())
            {
                string file = temp.Combine("cache.dat");
                Write(new DataSetAccessorFactory(new Version(1, 0), Utf8).GetDataSet<SerializableKeyValuePair<string, int>>(file, false), 1);

                var newer = new DataSetAccessorFactory(new Version(1, 1), Utf8).GetDataSet<SerializableKeyValuePair<string, int>>(file, false);

                Assert.Throws<InvalidDataException>(() => newer.OpenReader());
                // The refused file was closed again: it can still be deleted.
                newer.Delete();
                Assert.False(File.Exists(file));
            }
        }

        [Fact]
        public void AReaderResumesAtAPositionTakenEarlier()
        {
            using (var temp = new TempFolder())
            {
                var accessor = new DataSetAccessorFactory(new Version(1, 0), Utf8)
                    .GetDataSet<SerializableKeyValuePair<string, int>>(temp.Combine("events.dat"), false);
                Write(accessor, 1, 2, 3);

                long position;
                using (var reader = accessor.OpenFileForRead())
                {
                    reader.GetNextRecord();
                    position = reader.GetPosition();
                }

                using (var reader = accessor.OpenFileForRead())
                {
                    reader.SetPosition(position);
                    Assert.Equal(2, reader.GetNextRecord().Value);
                    Assert.Equal(3, reader.GetNextRecord().Value);
                    Assert.True(reader.IsEof());
                }
            }
        }

        [Fact]
        public void OpenOrCreateAppendsToTheExistingFileAndCreatesAMissingOne()
        {
            using (var temp = new TempFolder())
            {
                var accessor = new DataSetAccessorFactory(new Version(1, 0), Utf8)
                    .GetDataSet<SerializableKeyValuePair<string, int>>(temp.Combine("log.dat"), false);

                using (var dataSet = accessor.OpenOrCreateFile())
                    dataSet.AppendRecord(new SerializableKeyValuePair<string, int>("a", 1));
                using (var dataSet = accessor.OpenOrCreateFile())
                {
                    dataSet.MoveToEnd();
                    dataSet.AppendRecord(new SerializableKeyValuePair<string, int>("b", 2));
                }

                Assert.Equal(new[] { "a=1", "b=2" }, Read(accessor));
            }
        }

        [Fact]
        public void BinaryPositionLogKeepsLongValues()
        {
            using (var temp = new TempFolder())
            {
                var holder = new LogDataHolder(temp.Path, ".pos", new DataSetAccessorFactory(new Version(1, 0), Utf8));
                var accessor = holder.GetPositionLog("source").DataSetAccessor;

                using (var writer = accessor.Create())
                {
                    writer.AppendRecord(42L);
                    writer.AppendRecord(long.MaxValue);
                }

                var read = new List<long>();
                using (var reader = accessor.OpenReader())
                    while (!reader.IsEof())
                        read.Add(reader.GetNextRecord());

                Assert.Equal(new[] { 42L, long.MaxValue }, read);
                Assert.True(File.Exists(temp.Combine("source.pos")));
            }
        }
    }
}

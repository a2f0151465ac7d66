using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Csv;
using Xunit;

namespace Security.Tests.SpaCommonData
{
    public class SerializerTests
    {
        private static FileDataSet<IEnumerable<string>> CreateCsv(string file, string separator) =>
            DataSetUtils.CreateDataSet(file, DataSetTests.Utf8, new CsvParameters { Separator = separator },
                new CsvParametersSerializer(), new CsvDataSetFactory<IEnumerable<string>>(new CsvDataSerializer()),
                DataSetUtils.GetDefaultTextTraits(), false);

        private static FileDataSet<IEnumerable<string>> OpenCsv(string file) =>
            DataSetUtils.OpenDataSet(file, DataSetTests.Utf8, FileAccess.Read, new CsvParametersSerializer(),
                new CsvDataSetFactory<IEnumerable<string>>(new CsvDataSerializer()), DataSetUtils.GetDefaultTextTraits());

        [Fact]
        public void JsonRoundTripsARecord()
        {
            var serializer = new JsonObjectSerializer<SerializableKeyValuePair<string, string[]>>();
            var stream = new MemoryStream();

            serializer.Serialize(stream, DataSetTests.Utf8, new SerializableKeyValuePair<string, string[]>("key \"1\"", new[] { "a", "b\r\nc" }));
            stream.Position = 0;
            var read = serializer.Deserialize(stream, DataSetTests.Utf8);

            Assert.DoesNotContain("\n", DataSetTests.Utf8.GetString(stream.ToArray()));
            Assert.Equal("key \"1\"", read.Key);
            Assert.Equal(new[] { "a", "b\r\nc" }, read.Value);
        }

        [Fact]
        public void CsvRoundTripsQuotedFieldsWithTheSeparatorFromItsHeader()
        {
            using (var temp = new TempFolder())
            {
                string file = temp.Combine("report.csv");
                using (var dataSet = CreateCsv(file, ","))
                {
                    dataSet.AppendRecord(new[] { "plain", "with,comma", "say \"hi\"", null });
                    dataSet.AppendRecord(new[] { "second" });
                }

                Assert.Equal(new[] { "Separator:,", "plain,\"with,comma\",\"say \"\"hi\"\"\",", "second" }, File.ReadAllLines(file));
                using (var dataSet = OpenCsv(file))
                {
                    Assert.Equal(new[] { "plain", "with,comma", "say \"hi\"", "" }, dataSet.GetNextRecord());
                    Assert.Equal(new[] { "second" }, dataSet.GetNextRecord());
                    Assert.True(dataSet.IsEof());
                }
            }
        }

        [Theory]
        [InlineData("a;\"open")]
        [InlineData("\"closed\"tail;b")]
        public void AMalformedCsvLineIsReported(string line)
        {
            using (var temp = new TempFolder())
            {
                string file = temp.Combine("bad.csv");
                File.WriteAllText(file, "Separator:;\r\n" + line + "\r\n");

                using (var dataSet = OpenCsv(file))
                    Assert.Throws<InvalidDataException>(() => dataSet.GetNextRecord().ToList());
            }
        }

        [Fact]
        public void ACsvFileWithoutItsParametersHeaderIsRefused()
        {
            using (var temp = new TempFolder())
            {
                string file = temp.Combine("bad.csv");
                File.WriteAllText(file, "a;b\r\n");

                Assert.Throws<InvalidDataException>(() => OpenCsv(file));
            }
        }
    }
}

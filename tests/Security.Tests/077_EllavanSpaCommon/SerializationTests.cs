using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Ellavan.Spa.Common;
using Xunit;

namespace Security.Tests.SpaCommon
{
    [DataContract]
    public class Settings
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public string[] Hosts { get; set; }
    }

    public class SerializationTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "spa-" + Guid.NewGuid().ToString("N"));

        private static readonly Settings Sample = new Settings { Name = "audit; \"main\"", Port = 8080, Hosts = new[] { "one", "two" } };

        public SerializationTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose() => Directory.Delete(dir, true);

        private static void AssertSame(Settings loaded)
        {
            Assert.Equal(Sample.Name, loaded.Name);
            Assert.Equal(Sample.Port, loaded.Port);
            Assert.Equal(Sample.Hosts, loaded.Hosts);
        }

        [Fact]
        public void XmlUtilsRoundTripsThroughAFileAndAString()
        {
            string file = Path.Combine(dir, "settings.xml");
            XmlUtils.SaveObject(file, Sample);
            AssertSame(XmlUtils.LoadObject<Settings>(file));

            AssertSame(XmlUtils.Deserialize<Settings>(XmlUtils.Serialize(Sample, CultureInfo.InvariantCulture)));
        }

        [Fact]
        public void JsonUtilsRoundTripsThroughAFile()
        {
            string file = Path.Combine(dir, "settings.json");
            JsonUtils.SaveObject(file, Sample, Encoding.UTF8);

            Assert.Contains("\"Port\":8080", File.ReadAllText(file));
            AssertSame(JsonUtils.LoadObject<Settings>(file, Encoding.UTF8));
        }

        [Fact]
        public void CsvHelperRoundTripsValuesHoldingItsSeparatorsAndEscapes()
        {
            var values = new[] { "a;b", @"c\d", "line\r\nbreak", "", null };

            string csv = CsvHelper.Join(values);

            Assert.Equal(new[] { "a;b", @"c\d", "line\r\nbreak", "", "" }, CsvHelper.Split(csv, 5));
            Assert.Throws<ArgumentException>(() => CsvHelper.Split(csv, 6));
            Assert.Equal(new[] { 1, 2, 3 }, CsvHelper.SplitArray(CsvHelper.JoinArray(new[] { 1, 2, 3 }, i => i.ToString()), int.Parse));
        }

        [Fact]
        public void CsvConverterRoundTripsAVersion()
        {
            var version = new Version(9, 4, 120, 7);
            Assert.Equal(version, CsvConverter.ToVersion(CsvConverter.ToCsv(version)));
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Data.Legacy;
using Ellavan.Spa.Common.Data.Snapshot;
using Xunit;

namespace Security.Tests.SpaCommonData
{
    public class ChangeModelTests
    {
        [DataContract]
        public sealed class SnapshotRecord
        {
            [DataMember]
            public ChangeItem<Collection<SnapshotProperty>> Properties { get; set; }

            [DataMember]
            public Collection<ChangeDetail> Details { get; set; }
        }

        // Built as the report data holder builds its snapshot change serializer.
        private static JsonObjectSerializer<SnapshotRecord> SnapshotSerializer()
        {
            IDataContractSurrogate surrogate = new SnapshotChangeDataContractSurrogateFactory().Create();
            var knownTypes = new Collection<Type>();
            surrogate.GetKnownCustomDataTypes(knownTypes);
            return new JsonObjectSerializer<SnapshotRecord>(
                new DataContractJsonSerializer(typeof(SnapshotRecord), knownTypes, int.MaxValue, false, surrogate, false));
        }

        private static T RoundTrip<T>(IObjectSerializer<T> serializer, T value)
        {
            var stream = new MemoryStream();
            serializer.Serialize(stream, Encoding.UTF8, value);
            stream.Position = 0;
            return serializer.Deserialize(stream, Encoding.UTF8);
        }

        [Fact]
        public void AuditChangeWithDetailsRoundTrips()
        {
            var change = new AuditChange
            {
                ObjectPath = "/sites/hr",
                ChangeType = AuditChangeType.Renamed,
                WhenChanged = new DateTime(2024, 1, 5, 10, 0, 0, DateTimeKind.Utc),
                Who = @"CORP\ann",
            };
            change.ChangeDetails.Add(new AuditChangeDetail { Name = "Title", OldValue = "HR", NewValue = "People", IsMultipleValue = false });
            change.ObjectProperties.Add(new AuditObjectProperty(VisibilityMasks.Email) { DisplayName = "Url", Value = "http://hr" });

            var read = RoundTrip(new JsonObjectSerializer<DatabaseChange>(), new DatabaseChange(change, Guid.Empty)).Source;

            Assert.Equal(AuditChangeType.Renamed, read.ChangeType);
            Assert.Equal(change.WhenChanged, read.WhenChanged.ToUniversalTime());
            Assert.Equal(@"CORP\ann", read.Who);
            var detail = Assert.Single(read.ChangeDetails);
            Assert.Equal("HR->People", detail.OldValue + "->" + detail.NewValue);
            var property = Assert.Single(read.ObjectProperties);
            Assert.Equal(VisibilityMasks.Email, property.Visibility);
            Assert.True(property.IsObjProps);
        }

        [Fact]
        public void SnapshotPropertiesAndChangeDetailsRoundTripWithTheSurrogates()
        {
            var multiple = new MultipleProperty("Owners", "owners");
            multiple.Values.Add("ann");
            multiple.Values.Add("bob");
            var added = new MultiChangeDetail("Members", "members");
            added.Added.Add("carl");
            var record = new SnapshotRecord
            {
                Properties = new ChangeItem<Collection<SnapshotProperty>>
                {
                    OldValue = new Collection<SnapshotProperty> { new SingleProperty("Title", "title", "HR") },
                    NewValue = new Collection<SnapshotProperty> { new SingleProperty("Title", "title", "People"), multiple },
                },
                Details = new Collection<ChangeDetail>
                {
                    new SingleChangeDetail("Title", "title", new ChangeItem<string> { OldValue = "HR", NewValue = "People" }),
                    added,
                },
            };

            var read = RoundTrip(SnapshotSerializer(), record);

            Assert.Equal("HR", Assert.IsType<SingleProperty>(Assert.Single(read.Properties.OldValue)).Value);
            Assert.Equal(new[] { "ann", "bob" }, Assert.IsType<MultipleProperty>(read.Properties.NewValue[1]).Values);
            var single = Assert.IsType<SingleChangeDetail>(read.Details[0]);
            Assert.Equal("HR->People", single.Value.OldValue + "->" + single.Value.NewValue);
            Assert.Equal(new[] { "carl" }, Assert.IsType<MultiChangeDetail>(read.Details[1]).Added);
            Assert.Empty(((MultiChangeDetail)read.Details[1]).Removed);
        }

        [Fact]
        public void AnOldStoredContractLoadsAsTheCurrentTypes()
        {
            const string snapshotNs = "http:\\/\\/schemas.datacontract.org\\/2004\\/07\\/EllaVan.Spcr.Common.Data.Snapshot";
            const string dataNs = "http:\\/\\/schemas.datacontract.org\\/2004\\/07\\/EllaVan.Spcr.Common.Data";
            string json = "{\"Details\":["
                + "{\"__type\":\"SingleChangeDetail:" + dataNs + "\",\"DisplayName\":\"Title\",\"Name\":\"title\",\"NewValue\":\"People\",\"OldValue\":\"HR\"},"
                + "{\"__type\":\"MultiChangeDetail:" + dataNs + "\",\"DisplayName\":\"Members\",\"Name\":\"members\",\"Added\":[\"carl\"]}],"
                + "\"Properties\":{\"NewValue\":["
                + "{\"__type\":\"SingleProperty:" + snapshotNs + "\",\"DisplayName\":\"Title\",\"Name\":\"title\",\"Value\":\"People\"},"
                + "{\"__type\":\"MultipleProperty:" + snapshotNs + "\",\"DisplayName\":\"Owners\",\"Name\":\"owners\",\"Values\":[\"ann\"]}],"
                + "\"OldValue\":null}}";

            var read = SnapshotSerializer().Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(json)), Encoding.UTF8);

            var single = Assert.IsType<SingleChangeDetail>(read.Details[0]);
            Assert.Equal("title:HR->People", single.Name + ":" + single.Value.OldValue + "->" + single.Value.NewValue);
            var multi = Assert.IsType<MultiChangeDetail>(read.Details[1]);
            Assert.Equal(new[] { "carl" }, multi.Added);
            Assert.Empty(multi.Removed);
            Assert.Equal("People", Assert.IsType<SingleProperty>(read.Properties.NewValue[0]).Value);
            Assert.Equal(new[] { "ann" }, Assert.IsType<MultipleProperty>(read.Properties.NewValue[1]).Values.ToArray());
        }
    }
}

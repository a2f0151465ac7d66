extern alias SCMLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SCMLib::SCMLib.ConfigVersion;
using SCMLib::SCMLib.ServerAnalysis;
using SCMLib::SCMLib.ServerSessions;
using Xunit;
using V3 = SCMLib::SCMLib.ServerSessions.Version3;
using V4 = SCMLib::SCMLib.ServerSessions.Version4;

namespace Security.Tests.SCMLib
{
    public class ServerSessionVersionTests
    {
        sealed class V3Writer : ConfigSerializerProvider
        {
            public V3Writer()
            {
                currentType = legacyType = typeof(V3.ServerSession);
                serializers = new Dictionary<Type, XmlSerializer>
                {
                    { currentType, new XmlSerializer(currentType, new[] { typeof(Node), typeof(BaseNode), typeof(ServerNode) }) }
                };
            }
        }

        static BaseNode Node(string name)
        {
            var node = new BaseNode();
            node.ServerData.ServerName = name;
            return node;
        }

        [Fact]
        public void Version3SessionLoadsAsVersion4AndIsRewritten()
        {
            string path = Path.GetTempFileName();
            var start = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var v3 = new V3.ServerSession { Node = Node("srv1"), StartTime = start, EndTime = start.AddHours(1),
                MonitoringPlanItemName = "item" };
            v3.Position.Stage = SessionStageType.DataCollection;
            v3.Position.DataAnalysisEventOffset = start.AddMinutes(30);
            v3.LastCustomRegistryKeys.Add(@"HKLM\A");
            try
            {
                Assert.True(ConfigHelper.SaveToFile(v3, new V3Writer(), 3, path));
                var errors = new List<string>();

                V4.ServerSession v4 = ServerSessionLoader.LoadFromFileAndUpdate(path, errors);

                Assert.Empty(errors);
                Assert.Equal("srv1", v4.ServerName);
                Assert.Equal("item", v4.MonitoringPlanItemName);
                Assert.Equal(SessionStageType.DataCollection, v4.Stage);
                Assert.Equal(start, v4.SessionTime.Start);
                Assert.Equal(start.AddMinutes(30), v4.AnalizedEventbasedOffset);
                Assert.Equal(new[] { @"HKLM\A" }, v4.LastCustomRegistryKeys);
                Assert.Equal(4u, Config.ReadConfig(path, true).Version);
                Assert.Equal("srv1", ServerSessionLoader.LoadFromFile(path).ServerName);
            }
            finally { File.Delete(path); }
        }
    }
}

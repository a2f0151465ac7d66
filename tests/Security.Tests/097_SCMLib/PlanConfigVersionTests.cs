extern alias SCMLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SCMLib::SCMLib.Agent.PlanConfig;
using SCMLib::SCMLib.ConfigVersion;
using Xunit;
using V0 = SCMLib::SCMLib.Agent.PlanConfig.Version0;
using V1 = SCMLib::SCMLib.Agent.PlanConfig.Version1;
using V2 = SCMLib::SCMLib.Agent.PlanConfig.Version2;
using V3 = SCMLib::SCMLib.Agent.PlanConfig.Version3;

namespace Security.Tests.SCMLib
{
    public class PlanConfigVersionTests
    {
        // Writes a file as an older build did: the envelope with that version's own serializer.
        sealed class OldWriter : ConfigSerializerProvider
        {
            public OldWriter(Type type)
            {
                serializers = new Dictionary<Type, XmlSerializer> { { type, new XmlSerializer(type) } };
                currentType = legacyType = type;
            }
        }

        public static IEnumerable<object[]> OldPlans()
        {
            yield return new object[] { 0u, new V0.AgentPlanConfig("mp0") };
            yield return new object[] { 1u, new V1.AgentPlanConfig("mp1") };
            yield return new object[] { 2u, new V2.AgentPlanConfig("mp2") };
            yield return new object[] { 3u, new V3.AgentPlanConfig("mp3") };
        }

        [Theory]
        [MemberData(nameof(OldPlans))]
        public void OldPlanConfigLoadsAsCurrentVersionAndIsRewritten(uint version, object plan)
        {
            string path = Path.GetTempFileName();
            try
            {
                Assert.True(ConfigHelper.SaveToFile(plan, new OldWriter(plan.GetType()), version, path));

                V3.AgentPlanConfig loaded = AgentPlanConfigLoader.Instance.LoadFromFileAndUpdate(path);

                Assert.Equal("mp" + version, loaded.MonitoringPlanId);
                Assert.True(loaded.Active);
                Assert.Equal(3u, Config.ReadConfig(path, true).Version);
            }
            finally { File.Delete(path); }
        }
    }
}

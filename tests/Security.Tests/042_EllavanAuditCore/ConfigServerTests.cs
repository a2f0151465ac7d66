using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal.ConfigServer;
using Xunit;

namespace Security.Tests.AuditCore
{
    [Collection("AuditCore store")]
    public class ConfigServerTests : StoreFolderTest
    {
        readonly IConfigServer server = ConfigServerFactory.GetInstance();

        void StoreTree()
        {
            using (IACNode system = ACNodeFactory.CreateNode("System"))
            {
                IACNode mos = system.AddChild("ManagedObjects");
                for (int i = 0; i < 3; i++)
                {
                    IACNode mo = mos.AddChild("MO" + i, "ManagedObject");
                    mo.SetAttribute("Index", i);
                    mo.AddChild("Settings").SetAttribute("Enabled", i % 2 == 0);
                }
                server.Store(system, EnumStoreMode.esmUpdate);
            }
        }

        [Fact]
        public void StoresAndRetrievesByPathParentPathAndFilter()
        {
            StoreTree();

            using (IACNode mos = server.RetrieveByPath("System/ManagedObjects"))
                Assert.Equal(3u, mos.ChildCount);
            using (IACNode shallow = server.RetrieveByPath("/System/ManagedObjects/", DepthValue.WithDirectChildren))
                Assert.All(shallow.ChildrenDict.Values, mo => Assert.Equal(0u, mo.ChildCount));

            ICollection<IACNode> children = server.RetrieveByParentPath("System/ManagedObjects", DepthValue.NoChildren);
            Assert.Equal(new[] { "MO0", "MO1", "MO2" }, children.Select(n => n.Name).ToArray());
            Assert.Equal("System/ManagedObjects/MO1", children.ElementAt(1).Path);
            Assert.All(children, n => Assert.Equal(0u, n.ChildCount));

            IACNode found = server.RetrieveByFilter(PathFilter.MakeFilter("System/ManagedObjects/MO2/Settings")).Single();
            Assert.True(found.GetAttributeBool("Enabled"));
            Assert.Contains("MO2", File.ReadAllText(Path.Combine(Dir, "ConfigStore.xml")));
        }

        [Fact]
        public void UpdatesARetrievedNodeInPlace()
        {
            StoreTree();
            using (IACNode mo = server.RetrieveByPath("System/ManagedObjects/MO1"))
            {
                mo.SetAttribute("Index", 10);
                mo.AddChild("Extra");
                server.Store(mo, EnumStoreMode.esmUpdateModified);
            }

            using (IACNode mo = server.RetrieveByPath("System/ManagedObjects/MO1"))
            {
                Assert.Equal(10, mo.GetAttributeInt32("Index"));
                Assert.Equal(new[] { "Settings", "Extra" }, mo.ChildrenDict.Keys.ToArray());
            }

            using (IACNode replacement = ACNodeFactory.CreateNode("MO1"))
            {
                replacement.Path = "System/ManagedObjects/MO1";
                server.Store(replacement, EnumStoreMode.esmReplace);
            }
            using (IACNode mo = server.RetrieveByPath("System/ManagedObjects/MO1"))
                Assert.Equal(0u, mo.ChildCount);
        }

        [Fact]
        public void DeletesByPathAndByParentPath()
        {
            StoreTree();
            server.DeleteByPath("System/ManagedObjects/MO0");
            server.DeleteByPath("System/ManagedObjects/Nothing");
            Assert.Null(server.RetrieveByPathIfExists("System/ManagedObjects/MO0"));
            Assert.NotNull(server.RetrieveByPathIfExists("System/ManagedObjects/MO1"));

            server.DeleteByParentPath("System/ManagedObjects");
            Assert.Empty(server.RetrieveByParentPath("System/ManagedObjects"));
            Assert.NotNull(server.RetrieveByPathIfExists("System/ManagedObjects"));
        }

        [Fact]
        public void MissingNodesAndParentsFail()
        {
            Hrx notFound = Assert.Throws<Hrx>(() => server.RetrieveByPath("System/None"));
            Assert.Equal(unchecked((int)0x80070490), notFound.ErrorCode);

            using (IACNode orphan = ACNodeFactory.CreateNode("Orphan"))
            {
                orphan.Path = "No/Parent/Orphan";
                Hrx missingParent = Assert.Throws<Hrx>(() => server.Store(orphan, EnumStoreMode.esmUpdate));
                Assert.Equal(ConfigServerHrCodes.EC_STORAGE_MISSING_PARENT_NODE, missingParent.ErrorCode);
            }
        }

        [Fact]
        public void AGroupAppliesAllOrNothing()
        {
            StoreTree();
            IACNode added = ACNodeFactory.CreateNode("MO9");
            added.Path = "System/ManagedObjects/MO9";

            IOperationsGroup group = server.CreateGroup();
            server.Store(added, EnumStoreMode.esmUpdate, group);
            server.DeleteByPath("System/ManagedObjects/MO0", group);
            Assert.NotNull(server.RetrieveByPathIfExists("System/ManagedObjects/MO0"));
            group.Apply();
            Assert.NotNull(server.RetrieveByPathIfExists("System/ManagedObjects/MO9"));
            Assert.Null(server.RetrieveByPathIfExists("System/ManagedObjects/MO0"));

            IACNode orphan = ACNodeFactory.CreateNode("Orphan");
            orphan.Path = "No/Parent/Orphan";
            IOperationsGroup failing = server.CreateGroup();
            server.DeleteByPath("System/ManagedObjects/MO1", failing);
            server.Store(orphan, EnumStoreMode.esmUpdate, failing);
            Assert.Throws<Hrx>(() => failing.Apply());
            Assert.NotNull(server.RetrieveByPathIfExists("System/ManagedObjects/MO1"));
        }

        [Fact]
        public void ASubscriptionIsTriggeredByStoresAndDeletesUnderItsPath()
        {
            StoreTree();
            var seen = new List<ISubscribeModification>();
            IConfigSubscriptionsMgr mgr = ConfigSubscriptionsMgrFactory.GetInstance();
            IConfigServerSubscription subscription = mgr.CreateSubscription(
                EnumSubscribeOptions.ecsoSendModifiedData, EnumNodeModifyContent.enmcAllChanges, "System/ManagedObjects",
                (s, initial, mods) => seen.AddRange(mods));
            try
            {
                using (IACNode mo = server.RetrieveByPath("System/ManagedObjects/MO1"))
                {
                    mo.SetAttribute("Index", 5);
                    server.Store(mo, EnumStoreMode.esmUpdate);
                }
                Assert.Empty(seen);   // not started yet

                subscription.Start();
                using (IACNode mo = server.RetrieveByPath("System/ManagedObjects/MO1"))
                {
                    mo.SetAttribute("Index", 6);
                    server.Store(mo, EnumStoreMode.esmUpdate);
                }
                ISubscribeModification changed = Assert.Single(seen);
                Assert.Equal("System/ManagedObjects/MO1", changed.Path);
                Assert.Equal(EnumNodeModifyContent.enmcAttributesModified, changed.ModifyMask);
                Assert.Equal(6, changed.ModifiedData.GetAttributeInt32("Index"));
                Assert.Equal("System/ManagedObjects/MO1", changed.ModifiedData.Path);

                seen.Clear();
                server.DeleteByPath("System/ManagedObjects/MO2");
                server.DeleteByPath("System/Other");
                Assert.Contains(seen, m => m.Path == "System/ManagedObjects/MO2" && m.ModifyMask == EnumNodeModifyContent.enmcNodeDeleted);
                Assert.Contains(seen, m => m.Path == "System/ManagedObjects" && m.ModifyMask == EnumNodeModifyContent.enmcChildrenRemoved);
            }
            finally
            {
                mgr.RemoveSubscription(subscription);
            }
        }
    }
}

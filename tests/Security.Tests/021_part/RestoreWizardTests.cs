using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ADCR.RestoreWizard;
using Ellavan.ADA.Common;
using Ellavan.ADA.Workflow;
using PrivaLio.DataBase;
using PrivaLio.DataBase.AD;
using Xunit;

namespace Security.Tests.AdcrAgent
{
    // 087 (visible to the tests) has a TreeNode of its own in the global namespace.
    using TreeNode = System.Windows.Forms.TreeNode;

    [Collection("WinForms")]
    public class RestoreDatePageTests
    {
        [Fact]
        public void AStartMoreThan96HoursBackIsRefused()
        {
            using (var wizard = new Wizard(new[] { new CTaskInfo { DomainName = "corp.example.test" } }, true))
            using (var closer = new Timer { Interval = 200 })
            {
                // The refusal's error box is closed as a user would close it.
                closer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != wizard).ToList())
                        box.Close();
                };
                // The wizard's first page alone: its review page needs image lists that were not
                // shipped (InitializePages stops there under the empty form resources).
                var page = new RestoreDatePage();
                typeof(Wizard).GetMethod("AddPage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, new object[] { page });
                typeof(Wizard).GetMethod("ShowPage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, new object[] { 0 });
                wizard.Show();
                var start = (DateTimePicker)typeof(RestoreDatePage).GetField("startDatePicker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
                start.Value = DateTime.Now.AddDays(-5);
                closer.Start();

                wizard.OnNextClick(null, null);

                Assert.Same(page, wizard.GetCurrentPage());
            }
        }
    }

    [Collection("WinForms")]
    public class ChangeTreeBuilderTests
    {
        private static ADChangeElem Element(ChangeType type, string objectType, string path, params ADChangeDetails[] details)
        {
            var element = new ADChangeElem { ctChangeType = type, strObjectType = objectType, strObjectPath = path };
            element.arrDetails.AddRange(details);
            return element;
        }

        private static TreeNode Node(object tag)
        {
            return new TreeNode(tag.ToString()) { Tag = tag };
        }

        // A group's "group" change and its new member's "member" change find each other in the tree.
        [Fact]
        public void AMembershipChangeFindsItsCounterpart()
        {
            var groupChange = new ADChangeDetails { strPropName_Full = "group", strNewVal = "corp/Users/John" };
            var memberChange = new ADChangeDetails { strPropName_Full = "member", strNewVal = "corp/Groups/Admins" };
            var tree = new TreeView();
            TreeNode group = Node(Element(ChangeType.ctModify, "groupPolicyContainer", "corp/Groups/Admins", groupChange));
            TreeNode groupDetail = group.Nodes.Add("group");
            groupDetail.Tag = groupChange;
            TreeNode user = Node(Element(ChangeType.ctAdd, "user", "corp/Users/John", memberChange));
            TreeNode memberDetail = user.Nodes.Add("member");
            memberDetail.Tag = memberChange;
            tree.Nodes.Add(group);
            tree.Nodes.Add(user);

            var builder = new ChangeTreeBuilder();
            builder.BuildGroups(tree.Nodes);

            Assert.Single(builder.GetGroups());
            Assert.Same(memberDetail, builder.FindCounterpartNode(groupDetail));
            Assert.Same(groupDetail, builder.FindCounterpartNode(memberDetail));
            // A detail under no element has none.
            Assert.Null(builder.FindCounterpartNode(group));
        }
    }

    public class RestoreChangesTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "adcr-" + Guid.NewGuid().ToString("N"));

        public RestoreChangesTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void MemberAndLastattrValuesAreSplitOneRowEach()
        {
            var element = Element(new ADChangeDetails { strPropName_Full = "member", strNewVal = "a; b", strOldVal = "c" },
                new ADChangeDetails { strPropName_Full = "description", strNewVal = "x;y" });

            ADChangeNormalizer.SplitMultiValueDetails(new ArrayList { element });

            var rows = element.arrDetails.Cast<ADChangeDetails>().ToList();
            Assert.Equal(new[] { "x;y", "a", "b", "" }, rows.Select(r => r.strNewVal));
            Assert.Equal(new[] { "", "", "", "c" }, rows.Select(r => r.strOldVal));
        }

        private static ADChangeElem Element(params ADChangeDetails[] details)
        {
            var element = new ADChangeElem();
            element.arrDetails.AddRange(details);
            return element;
        }

        // Two dumps of the directory (a line per attribute value) give the added, removed and
        // modified objects; filtered properties are left out.
        [Fact]
        public void TwoDumpsGiveTheObjectsChanges()
        {
            string before = Path.Combine(dir, "before.dump"), after = Path.Combine(dir, "after.dump");
            File.WriteAllLines(before, new[]
            {
                "g1\tuser\tCN=John,DC=corp\tdescription\told",
                "g1\tuser\tCN=John,DC=corp\twhenChanged\t1",
                "g2\tgroup\tCN=Gone,DC=corp\tcn\tGone",
                "g3\tgroup\tCN=Admins,DC=corp\tmember\tCN=A",
            });
            File.WriteAllLines(after, new[]
            {
                "g1\tuser\tCN=John,DC=corp\tdescription\tnew",
                "g1\tuser\tCN=John,DC=corp\twhenChanged\t2",
                "g3\tgroup\tCN=Admins,DC=corp\tmember\tCN=A",
                "g4\tuser\tCN=Ann,DC=corp\tcn\tAnn",
            });
            var builder = new ADChangeBuilder("corp") { PropertiesFilter = new Ellavan.ADA.AuditDataModel.RollbackWizardFilter("corp") };

            var changes = builder.Compare2(before, after).changes.Cast<ADChangeElem>().ToDictionary(c => c.strObjectGuid);

            Assert.Equal(new[] { "g1", "g2", "g4" }, changes.Keys.OrderBy(k => k));
            Assert.Equal(ChangeType.ctModify, changes["g1"].ctChangeType);
            var description = (ADChangeDetails)changes["g1"].arrDetails.Cast<ADChangeDetails>().Single();
            Assert.Equal(("description", "old", "new"), (description.strPropName_Full, description.strOldVal, description.strNewVal));
            Assert.Equal(ChangeType.ctRemove, changes["g2"].ctChangeType);
            Assert.Equal(ChangeType.ctAdd, changes["g4"].ctChangeType);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using GPReportingLib.CommandLine;
using Xunit;

namespace Security.Tests.GpoReportingPolicyIds
{
    public class PolicyIdArgumentParserTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "gpo-ids-" + Guid.NewGuid().ToString("N"));
        readonly Guid a = Guid.NewGuid();
        readonly Guid b = Guid.NewGuid();

        public PolicyIdArgumentParserTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose() => Directory.Delete(dir, true);

        static PolicyIdCmdArgumentContainer Parse(params string[] pairs)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                options.Add(pairs[i], pairs[i + 1]);
            }

            return new PolicyIdArgumentParser().ParsePolicyIdArguments(options);
        }

        string IdFile()
        {
            string file = Path.Combine(dir, "ids.txt");
            File.WriteAllText(file, a + "\n" + b.ToString("B") + "\n");
            return file;
        }

        [Fact]
        public void PolicyIncludesItsIdBeforeTheFilesAndABadGuidThrows()
        {
            PolicyIdCmdArgumentContainer one = Parse("--policy", a.ToString(), "--exclude-policies", IdFile());

            Assert.Equal(PolicyIdCmdActionType.Include, one.CmdTypeArgument);
            Assert.Equal(new[] { a }, one.PolicyIdList);
            Assert.Throws<FormatException>(() => Parse("--policy", "not-a-guid"));
        }

        [Fact]
        public void IncludeFileIncludesItsIdsAndAnUnreadableOneExcludesNone()
        {
            PolicyIdCmdArgumentContainer listed = Parse("--include-policies", IdFile());
            PolicyIdCmdArgumentContainer missing = Parse("--include-policies", Path.Combine(dir, "missing.txt"));

            Assert.Equal(PolicyIdCmdActionType.Include, listed.CmdTypeArgument);
            Assert.Equal(new[] { a, b }, listed.PolicyIdList);
            Assert.Equal(PolicyIdCmdActionType.Exclude, missing.CmdTypeArgument);
            Assert.Empty(missing.PolicyIdList);
        }

        [Fact]
        public void ExcludeFileExcludesItsIdsAndNoOptionExcludesNone()
        {
            PolicyIdCmdArgumentContainer excluded = Parse("--exclude-policies", IdFile());
            PolicyIdCmdArgumentContainer none = Parse();

            Assert.Equal(PolicyIdCmdActionType.Exclude, excluded.CmdTypeArgument);
            Assert.Equal(new[] { a, b }, excluded.PolicyIdList);
            Assert.Equal(PolicyIdCmdActionType.Exclude, none.CmdTypeArgument);
            Assert.Empty(none.PolicyIdList);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellavan.Spa.Sit.Snapshot.Processor
{
    /// <summary>
    /// Processes a path snapshot in place: the objects are ordered by path, and each principal
    /// given access to a path is followed through its group members (nested groups included), so
    /// every account with access to a path gets its own line.
    /// </summary>
    public class PathSnapshotProcessor
    {
        internal const string ObjectTag = "O";
        internal const string MemberTag = "M";
        internal const string AccessTag = "A";
        private const char Separator = '\t';
        private const char NameSeparator = ';';

        private readonly string _path;

        public PathSnapshotProcessor(string path)
        {
            _path = path;
        }

        public static string FormatObject(string type, string url, string name, IEnumerable<string> principals)
        {
            return string.Join(Separator.ToString(), ObjectTag, type, url, name, string.Join(NameSeparator.ToString(), principals));
        }

        public static string FormatMember(string group, string member)
        {
            return string.Join(Separator.ToString(), MemberTag, group, member);
        }

        public void Process()
        {
            string[][] lines = File.ReadAllLines(_path).Select(l => l.Split(Separator)).ToArray();
            var members = lines.Where(l => l[0] == MemberTag)
                .GroupBy(l => l[1], StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.Select(l => l[2]).ToList(), StringComparer.OrdinalIgnoreCase);
            var objects = lines.Where(l => l[0] == ObjectTag).OrderBy(l => l[2], StringComparer.OrdinalIgnoreCase).ToList();

            string tempPath = _path + ".tmp";
            using (var writer = new StreamWriter(tempPath))
            {
                foreach (string[] item in objects)
                {
                    writer.WriteLine(string.Join(Separator.ToString(), item));
                    var accounts = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (string principal in item[4].Split(new[] { NameSeparator }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        Expand(principal, members, accounts, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
                    }
                    foreach (string account in accounts)
                    {
                        writer.WriteLine(string.Join(Separator.ToString(), AccessTag, item[2], account));
                    }
                }
            }
            File.Delete(_path);
            File.Move(tempPath, _path);
        }

        private static void Expand(string principal, Dictionary<string, List<string>> members, SortedSet<string> accounts, HashSet<string> seen)
        {
            if (!seen.Add(principal))
            {
                return;
            }
            List<string> groupMembers;
            if (!members.TryGetValue(principal, out groupMembers))
            {
                accounts.Add(principal);
                return;
            }
            foreach (string member in groupMembers)
            {
                Expand(member, members, accounts, seen);
            }
        }
    }
}

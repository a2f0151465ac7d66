/*
 * Builds the folder and file-name suffix used for trace files of a plan and an optional item.
 * Folder paths are made absolute through the Win32 GetFullPathNameW call. They then get one
 * subfolder for the plan and one for the item, each named by the given name or by the GUID in
 * braced form. In names and suffixes, each character that is invalid in file names or paths is
 * replaced by an underscore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace EllaVan.CommonHelper.Tracing
{
    public static class TraceFilePropertiesHelper
    {
        [DllImport("Kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetFullPathNameW(string path, uint bufferLength,
            StringBuilder buffer, ref IntPtr lpFilePart);

        private static List<char> _invalidFileNameChars = Path.GetInvalidFileNameChars().ToList();
        private static List<char> _invalidPathChars = Path.GetInvalidPathChars().ToList();

        public static string GetTracePath(string tracePath, Guid plan, string planName, Guid item, string itemName)
        {
            //normalize TracePath
            tracePath = GetFullTracePath(tracePath);

            // Without a plan the item is ignored too, and only the normalized root is returned.
            if (plan == Guid.Empty)
                return tracePath;

            string str = string.IsNullOrEmpty(planName) ? plan.ToString("B") : planName; //{00000000-0000-0000-0000-000000000000}
            str = ToValidPath(str);
            var path = Path.Combine(tracePath, str);

            // For example, root "logs", plan name "Daily" and an item named "A:B" give "<current
            // directory>\logs\Daily\A_B", since the colon is invalid in a file name.
            if (item != Guid.Empty)
            {
                str = string.IsNullOrEmpty(itemName) ? item.ToString("B") : itemName;
                str = ToValidPath(str);
                path = Path.Combine(path, str);
            }
            return path;
        }

        public static string GetTracePath(string tracePath, Guid plan, Guid item)
        {
            return GetTracePath(tracePath, plan, null, item, null);
        }

        public static string GetTraceFileSuffix(string suffix, Guid plan, Guid item)
        {
            suffix = ToValidPath(suffix);

            // A null suffix stays null when there is no plan. An empty suffix is not null, so with
            // a plan it yields a leading underscore before the GUID.
            if (plan == Guid.Empty)
                return suffix;

            string res;
            // The item GUID takes precedence, and the plan GUID is used only when no item is
            // given.
            if (item != Guid.Empty)
                res = (suffix != null ? suffix + '_' : string.Empty) + item.ToString("B");
            else
                res = (suffix != null ? suffix + '_' : string.Empty) + plan.ToString("B");

            return res;
        }

        private static string ToValidPath(string str, char c = '_')
        {
            if (string.IsNullOrEmpty(str))
                return str;
            var ret = string.Empty;
            foreach (var ch in str)
            {
                if (_invalidFileNameChars.Contains(ch) || _invalidPathChars.Contains(ch))
                    ret += c.ToString();
                else
                    ret += ch.ToString();
            }
            return ret;
        }

        private static string GetFullTracePath(string path)
        {
            // A zero return from the API means failure and keeps the original path; null or empty
            // input is returned before any call.
            const uint MAX_PATH = 32768;

            if (string.IsNullOrEmpty(path))
                return path;

            // Calls GetFullPathName with lpFileName set to path
            // and lpBuffer set to result
            var pathResult = path;
            // Forms non-const variable "result" with maximal capacity for future call GetFullPathName
            var result = new StringBuilder((int)MAX_PATH);
            IntPtr TEMP = IntPtr.Zero;
            if (GetFullPathNameW(path, (uint)result.Capacity,
                result, ref TEMP) != 0)
                pathResult = result.ToString();
            return pathResult;
        }
    }
}

/*
 * Reads the file count and file size in MB for each named directory listener from appSettings.
 * Values that are missing or not valid unsigned integers fall back to a built-in default table.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;

#nullable enable
namespace SCMLib
{
    public static class LoggerSettingReader
    {
        public enum WellKnownDirectoryListener
        {
            HostDefault,
            ShimMpShortActions,
            ShimMpLongActions,
            HttpMessageHandler,
            AuditArchiveUploader
        }

        /// <summary>
        /// Each tuple is (file count, file size in MB). For example, ShimMpShortActions defaults to
        /// 1 file of 5 MB.
        /// </summary>
        private static Dictionary<WellKnownDirectoryListener, (int, int)> defaults = new Dictionary<WellKnownDirectoryListener, (int, int)>
        {
            { WellKnownDirectoryListener.HostDefault, (2, 50) },
            { WellKnownDirectoryListener.ShimMpShortActions, (1, 5) },
            { WellKnownDirectoryListener.ShimMpLongActions, (1, 5) },
            { WellKnownDirectoryListener.HttpMessageHandler, (2, 50) },
            { WellKnownDirectoryListener.AuditArchiveUploader, (2, 50) }
        };

        public static int GetFileCount(WellKnownDirectoryListener wkdl)
        {
            string? appSetting = ConfigurationManager.AppSettings.Get(GetFileCountKey(wkdl));
            // uint.TryParse rejects negative numbers, text and an empty value. Any of these, or a
            // missing key, falls back to the default.
            if (appSetting == null || !uint.TryParse(appSetting, out uint result))
            {
                result = (uint)GetDefaultFileCount(wkdl);
            }

            return (int)result;
        }

        public static int GetFileSizeMB(WellKnownDirectoryListener wkdl)
        {
            string? appSetting = ConfigurationManager.AppSettings.Get(GetFileSizeKey(wkdl));

            if (appSetting == null || !uint.TryParse(appSetting, out uint result))
            {
                // For example, with no DLFileSizeMB.HostDefault setting this returns 50.
                result = (uint)GetDefaultFileSizeMB(wkdl);
            }

            return (int)result;

        }

        private static string GetFileCountKey(WellKnownDirectoryListener wkdl)
            => string.Format(CultureInfo.InvariantCulture.NumberFormat, "DLFileCount.{0}", wkdl);

        private static string GetFileSizeKey(WellKnownDirectoryListener wkdl)
            => string.Format(CultureInfo.InvariantCulture.NumberFormat, "DLFileSizeMB.{0}", wkdl);

        private static int GetDefaultFileSizeMB(WellKnownDirectoryListener wkdl)
        {
            // An enum value that is not in the table, such as an undefined cast integer, throws
            // instead of returning a default.
            return defaults.TryGetValue(wkdl, out (int, int) p) ? p.Item2 : throw new ArgumentOutOfRangeException("tupleIndex", wkdl, null);
        }

        private static int GetDefaultFileCount(WellKnownDirectoryListener wkdl)
        {
            return defaults.TryGetValue(wkdl, out (int, int) p) ? p.Item1 : throw new ArgumentOutOfRangeException("tupleIndex", wkdl, null);
        }
    }
}

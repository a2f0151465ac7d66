using Ellavan.Common.Logger.ObjectModel.HeaderFormatting;

namespace Ellavan.Common.Logger.ObjectModel
{
    /// <summary>
    /// A log listener that writes files into a folder: its level, folder, file name, how many
    /// files it keeps and how large each may grow (bytes).
    /// </summary>
    public class DirectoryListenerInfo
    {
        public TraceLevel Level { get; set; } = TraceLevel.Info;

        public int FilesCount { get; set; } = 10;

        public int LogSize { get; set; } = 10 * 1024 * 1024;

        public string Path { get; set; }

        public string Name { get; set; } = "Trace";

        /// <summary>
        /// When set, the listener writes a header line as the options say.
        /// </summary>
        public HeaderOptions HeaderOptions { get; set; }
    }
}

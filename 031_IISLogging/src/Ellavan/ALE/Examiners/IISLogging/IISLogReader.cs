/*
 * Reads IIS-style text logs from a directory and turns each data line into an IISLogRecordData.
 * One constructor copies recent log files from a remote path built from the computer's host name
 * into a new temporary folder that the reader owns. The other constructor uses an existing local
 * directory. GetAllItems lazily walks every file line by line, rebuilding a column map at each
 * "#Fields: " header and using it to pick values from the lines that follow. Dispose deletes the
 * folder only when flagged, so call it after enumeration ends.
 */
namespace Ellavan.ALE.Examiners.IISLogging
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Ellavan.ALE.DomainModel.Network;
    using Ellavan.ALE.DomainModel.Security;
    using Ellavan.ALE.Infrastructure.API;
    using Ellavan.ALE.Infrastructure.API.Application;
    using Ellavan.ALE.Infrastructure.API.Extensions;
    using Ellavan.ALE.Infrastructure.API.Helpers;
    using Ellavan.ALE.Infrastructure.API.Logging;
    using Ellavan.ALE.Infrastructure.API.Services;
    using Ellavan.ALE.Resources;
    using Ellavan.ALE.Services.API.IISLogging;
    using Ellavan.ALE.Services.API.Queries.Common;

    /// <summary>
    /// Reads all items from specific log-source.
    /// </summary>
    internal sealed class IISLogReader : IItemsReader<IISLogRecordData>, System.IDisposable
    {
        /// <summary>
        /// Column names as they appear in the "#Fields: " header; they are the keys used to look up
        /// each value's position in a data line.
        /// </summary>
        private const string DateFieldName = "date";
        private const string TimeFieldName = "time";
        private const string MethodFieldName = "cs-method";
        private const string UriFieldName = "cs-uri-stem";
        private const string QueryFieldName = "cs-uri-query";
        private const string UserFieldName = "cs-username";
        private const string IpAddressFieldName = "c-ip";
        private const string AgentFieldName = "cs(User-Agent)";
        private const string Status = "sc-status";

        private readonly string _localLogsDirectory;
        /// <summary>
        /// True when Dispose must delete _localLogsDirectory, as with the temporary copy made by
        /// the first constructor.
        /// </summary>
        private readonly bool _requiredDeleteFolder;
        /// <summary>
        /// Host name inserted into error messages; it is empty when the reader was given a local
        /// directory.
        /// </summary>
        private readonly string _exchangeServer;
        private readonly IFileManager _fileManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="IISLogReader"/> class.
        /// </summary>
        /// <param name="computer">The computer.</param>
        /// <param name="credentials">The credentials.</param>
        /// <param name="logManager">The log manager.</param>
        /// <param name="appSettings">The application settings.</param>
        /// <param name="fileManager">The file manager.</param>
        public IISLogReader(Computer computer, Credentials credentials, ILogManager logManager, ISettings appSettings, IFileManager fileManager)
        {
            var logsDirectory = logManager.GetSettings(computer, credentials).LogsDirectory;

            this._exchangeServer = computer.HostName;
            this._fileManager = fileManager;

            // Copying runs during construction, so building this reader can take time and can
            // throw.
            this._localLogsDirectory = this.CopyLogsToLocalPc(computer, Path.Combine(logsDirectory, CommonStrings.UserAccounts), appSettings.ExaminingDaysRange);
            this._requiredDeleteFolder = true;
        }

        public IISLogReader(string localLogsDirectory, bool requiredDeleteFolder, IFileManager fileManager)
        {
            if (!fileManager.IsDirectoryExists(localLogsDirectory))
                throw new System.ArgumentException("The local directory must exists");

            this._exchangeServer = string.Empty;
            this._localLogsDirectory = localLogsDirectory;
            this._requiredDeleteFolder = requiredDeleteFolder;
            this._fileManager = fileManager;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // An AleException from deleting is only logged at debug level, so Dispose does not
            // throw for it.
            if (this._requiredDeleteFolder)
                try
                {
                    this._fileManager.Delete(this._localLogsDirectory);
                }
                catch (AleException ex)
                {
                    Logger.Debug(ex.MakeErrorMessage("Unable to delete temporary folder with logs: "));
                }
        }

        /// <summary>
        /// Gets all items.
        /// </summary>
        /// <returns>
        /// Returns items from specific log-source.
        /// </returns>
        public IEnumerable<IISLogRecordData> GetAllItems()
        {
            // One map is shared across all files and is rebuilt only at a header, so a file with
            // no header is parsed with the previous file's columns.
            var fieldsLocation = new Dictionary<string, int>();
            var logFiles = this._fileManager.GetFiles(this._localLogsDirectory);

            foreach (var logFile in logFiles)
            {
                foreach (var line in this._fileManager.ReadFileLines(logFile))
                {
                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    // Comment lines other than the "#Fields: " header are ignored.
                    if (line.StartsWith("#"))
                    {
                        if (!line.StartsWith("#Fields: "))
                            continue;

                        Logger.Debug(line);
                        this.ExtractFieldsLocation(fieldsLocation, line);
                        continue;
                    }

                    // Runs of spaces count as one separator, so "a  b" yields two values and a
                    // value containing a space would shift later columns.
                    var values = line.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

                    // Throws if no header has been seen yet, or if there are fewer values than
                    // mapped columns: a 10-column header with a 9-value line fails. The exception
                    // surfaces while the caller is enumerating, not when the method is called.
                    if (values.Length < fieldsLocation.Count || fieldsLocation.Count == 0)
                    {
                        Logger.Debug("Unable to parse line because some fields were missed: " + line);
                        throw new ServiceException(ResourceStrings.GetMessageText().AsFormat(this._exchangeServer));
                    }

                    // All fields except the query are required by ExtractFieldsLocation, so
                    // indexing the map cannot fail for them.
                    yield return new IISLogRecordData
                    {
                        TimeStampString = ExtractDateTime(fieldsLocation, values),
                        ClientIPAddress = values[fieldsLocation[IpAddressFieldName]],
                        Method = values[fieldsLocation[MethodFieldName]],
                        UriStem = values[fieldsLocation[UriFieldName]],
                        UriQuery = SafeGetValue(values, fieldsLocation, QueryFieldName),
                        UserName = values[fieldsLocation[UserFieldName]],
                        UserAgent = values[fieldsLocation[AgentFieldName]],
                        Status = values[fieldsLocation[Status]]
                    };
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the header lacks the column; a present column is within
        /// range because of the length check in GetAllItems.
        /// </summary>
        private static string SafeGetValue(string[] values, Dictionary<string, int> fieldsLocation, string fieldName)
        {
            int location;
            if (!fieldsLocation.TryGetValue(fieldName, out location))
                return string.Empty;

            return values[location];
        }

        private static string ExtractDateTime(Dictionary<string, int> fieldsLocation, string[] values)
        {
            // Joins the date value and the time value with a single space.
            return values[fieldsLocation[DateFieldName]] + " " + values[fieldsLocation[TimeFieldName]];
        }

        private void ExtractFieldsLocation(Dictionary<string, int> fieldsLocation, string fileLine)
        {
            //the head of the line: #Fields:
            fieldsLocation.Clear();
            // 8 is the length of "#Fields:". The space that follows is dropped by
            // RemoveEmptyEntries, so "#Fields: date time" maps date to 0 and time to 1.
            var columnsString = fileLine.Substring(8);
            var values = columnsString.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            // A repeated column name keeps its last index and lowers the map's count below the
            // number of columns.
            for (int i = 0; i < values.Length; ++i)
                fieldsLocation[values[i]] = i;

            // Every column read directly by GetAllItems must be present; only cs-uri-query is
            // optional.
            if (!fieldsLocation.ContainsKey(DateFieldName) ||
                !fieldsLocation.ContainsKey(TimeFieldName) ||
                !fieldsLocation.ContainsKey(MethodFieldName) ||
                !fieldsLocation.ContainsKey(UriFieldName) ||
                !fieldsLocation.ContainsKey(UserFieldName) ||
                !fieldsLocation.ContainsKey(IpAddressFieldName) ||
                !fieldsLocation.ContainsKey(AgentFieldName) ||
                !fieldsLocation.ContainsKey(Status)
                )
            {
                Logger.Debug("Unable to parse line because some fields were missed: " + columnsString);
                throw new ServiceException(ResourceStrings.GetMessageText().AsFormat(this._exchangeServer));
            }
        }

        private string CopyLogsToLocalPc(Computer computer, string serverLogsDirectory, ushort examiningDaysRange)
        {
            Logger.Debug("Copy IIS logs to local PC");

            // A new GUID gives each reader its own folder under the temp path.
            var localLogsDirectoryPath = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString());
            string result;
            try
            {
                this._fileManager.CreateDirectory(localLogsDirectoryPath);
                serverLogsDirectory = serverLogsDirectory.MakeRemotePath(computer.HostName);

                // Only files last written within the range before now (UTC) are copied. A range of
                // 7 keeps files written in the last seven days; a range of 0 keeps only files
                // written after this moment.
                var minDateTime = System.DateTime.UtcNow.AddDays(-examiningDaysRange);
                this._fileManager
                    .GetFiles(serverLogsDirectory)
                    .Where(file => this._fileManager.GetLastWriteTimeUtc(file) > minDateTime)
                    .ForEach(file => this._fileManager.Copy(file, Path.Combine(localLogsDirectoryPath, Path.GetFileName(file))));

                result = localLogsDirectoryPath;
            }
            catch (AleException ex)
            {
                // Removes the partly filled folder before throwing the wrapped exception with help
                // text, so a failed construction leaves no temporary copy behind.
                this._fileManager.Delete(localLogsDirectoryPath);

                throw Utils.GetExcpetionWithCorrectMessage<AleException>(ResourceStrings.GetHelpText().AsFormat(computer.GetLogName()), ex);
            }

            return result;
        }
    }
}

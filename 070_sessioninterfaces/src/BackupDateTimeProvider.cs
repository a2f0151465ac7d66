using System;
using System.Collections.Generic;
using PrivaLio;
using System.IO;

namespace sessioninterfaces
{
    /// <summary>
    /// Backup file name generator
    /// </summary>
    public class BackupDateTimeProvider : IBackupProvider
    {
        /// <summary>
        /// Backup extension
        /// </summary>
        public const string EXTENSION = ".bak";
        /// <summary>
        /// Backup directory
        /// </summary>
        string _path;
        /// <summary>
        /// Max iteration for file name generation
        /// </summary>
        public const int MAX_GENERATION_ATTEMPS = 20;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="path">Backup directory</param>
        public BackupDateTimeProvider(string path)
        {
            CheckPrecondition(path);
            _path = path;
        }

        /// <summary>
        /// Backup directory
        /// </summary>
        public string Path
        {
            get { return _path; }
            set
            {
                CheckPrecondition(value);
                _path = value;
            }
        }
        /// <summary>
        /// Input arguments preconditions
        /// </summary>
        /// <param name="path">Backup directory</param>
        void CheckPrecondition(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            string tmp = path;
            if (Directory.Exists(tmp) == false)
            {
                throw new DirectoryNotFoundException(string.Format("Directory '{0}' is not exists.", path));
            }
        }

        #region IBackupProvider Members
        /// <summary>
        /// Backup file name generator
        /// </summary>
        /// <returns>New backup file name</returns>
        public string Name()
        {
            int iterations = 0;
            string name = string.Empty;
            DateTime time = DateTime.Now;
            do
            {
                name = string.Format(@"{0}{1}", System.IO.Path.Combine(_path, AD_Utils.ConstructFileName(time)), EXTENSION);
                time = time.AddSeconds(1);
                ++iterations;
            } while (File.Exists(name) && iterations < MAX_GENERATION_ATTEMPS);
            if (iterations >= MAX_GENERATION_ATTEMPS && File.Exists(name))
                throw new Exception("Unable to generate a backup name. Retry later.");
            return name;
        }
        /// <summary>
        /// Get the list of already generated backup files
        /// </summary>
        /// <returns>List of backup files</returns>
        public string[] AvailableBackups()
        {
            return Directory.GetFiles(_path, "*" + EXTENSION, SearchOption.TopDirectoryOnly);
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// A node in the report tree that holds child folders and reports; instances sort by Name using
    /// the current culture's ordering.
    /// </summary>
    public class ReportFolder : IComparable<ReportFolder>, IReport
    {
        private Status _status;
        private string _key = string.Empty;
        private string _guid = string.Empty;
        private string _fullPath = string.Empty;
        private string _baseDirectory = string.Empty;
        private List<ReportFolder> _folders = new List<ReportFolder>();
        private List<Report> _reports = new List<Report>();
        private bool _isRoot;

        /// <summary>
        /// Constructor
        /// </summary>
        public ReportFolder()
        {
        }

        /// <summary>
        /// Technical folder name
        /// </summary>
        public string Name
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        /// <summary>
        /// Display folder name
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Name holds the XML-encoded form, so characters escaped as _xHHHH_ sequences show
                // up decoded here, while Name keeps the encoded form.
                return XmlConvert.DecodeName(_key);
            }
        }

        public string TypeGUID
        {
            get
            {
                return _guid;
            }
            set
            {
                _guid = value;
            }
        }

        public List<Report> Reports
        {
            get
            {
                return _reports;
            }
            set
            {
                _reports = value;
            }
        }

        public List<ReportFolder> Folders
        {
            get
            {
                return _folders;
            }
            set
            {
                _folders = value;
            }
        }

        /// <summary>
        /// Status information to determine visual presentation within report tree
        /// </summary>
        [XmlIgnore]
        public Status Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        public string FullPath
        {
            get
            {
                return _fullPath;
            }
            set
            {
                _fullPath = value;
            }
        }

        public int CompareTo(ReportFolder folder)
        {
            // Throws NullReferenceException if this folder's Name is null; a null argument folder
            // also throws.
            return Name.CompareTo(folder.Name);
        }
 
        /// <summary>
        /// Indicates whether this folder has children folders or reports.
        /// </summary>
        /// <returns>Returns true if the folder has children folders or reports, otherwise false.</returns>
        public bool HasChildren()
        {
            return (Folders.Count > 0) || (Reports.Count > 0);
        }

        /// <summary>
        /// 	Reads the list of children folders and Reports from the file system. If they exist
        /// 	the function returns there is children available.		
        /// </summary>
        /// <returns>Returns true if the folder has content else false.</returns>
        public bool HasChildrenPartialLoad()
        {
            // Touches the file system on every call and throws if FullPath is empty or does not
            // exist; only .rdl files count as reports, while any subdirectory counts.
            return Directory.GetDirectories(FullPath, "*.*", SearchOption.TopDirectoryOnly).Length != 0
                   || Directory.GetFiles(FullPath, "*.rdl", SearchOption.TopDirectoryOnly).Length != 0;
        }

        public bool ReportFolderExists(string reportFolderName)
        {
            bool exists = false;
            // With exists starting false and combined by &&, the loop body can never set it true,
            // so this method always returns false whatever the tree holds.
            for (int i = 0; i < Folders.Count && !exists; ++i)
                exists = exists && Folders[i].ReportFolderExists(reportFolderName);
            return exists;
        }

        /// <summary>
        /// Checks whether Folder contains a report with specified name
        /// </summary>
        /// <param name="reportName">the Report's name</param>
        /// <returns></returns>
        public bool ReportExists(string reportName)
        {
            // Exact, case-sensitive match on the report name, and only among this folder's direct
            // reports.
            return Reports.Exists(report => report.Name == reportName);
        }

        public string BaseDirectory
        {
            get
            {
                return _baseDirectory;
            }
            set
            {
                _baseDirectory = value;
            }
        }

        /// <summary>
        /// Indicates whether this folder is report tree root.
        /// </summary>
        public bool IsRoot
        {
            get
            {
                return _isRoot;
            }
            set
            {
                _isRoot = value;
            }
        }

        /// <summary>
        /// Folder names come first, then report names, each in list order; duplicates are kept.
        /// </summary>
        public string[] GetEntireItems()
        {
            List<string> items = new List<string>();
            foreach (ReportFolder folder in Folders)
                items.Add(folder.Name);
            foreach (Report report in Reports)
                items.Add(report.Name);
            return items.ToArray();
        }

        /// <summary>
        /// Checks if folder is hidden
        /// </summary>
        /// <param name="reportFolder"></param>
        /// <returns></returns>
        public static bool IsHiddenReportFolder(ReportFolder reportFolder)
        {
            // Compared case-insensitively under the current culture, so the result can vary with
            // the thread culture.
            return reportFolder.Name
                .Equals(ReportingConstants.HiddenReportFolderName, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Check if item contains in hidden folders
        /// </summary>
        /// <param name="reportFolder"></param>
        /// <returns></returns>
        public static bool IsInHiddenReportFolders(ReportFolder reportFolder)
        {
            // True when Name matches any entry in HiddenFolders, ignoring case; a null Name never
            // matches.
            return ReportingConstants.HiddenFolders
                .Any(e => e.Equals(reportFolder.Name, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Make a copy of reportFolder2
        /// </summary>
        /// <param name="reportFolder"></param>
        /// <param name="reportFolder2"></param>
        public static void CopyReportFolder(ReportFolder reportFolder, ReportFolder reportFolder2)
        {
            // assign properties of reportFolder2 to reportFolder;
            reportFolder.Name = reportFolder2.Name;
            // TypeGUID is not copied, so the target keeps its own value.
            reportFolder.FullPath = reportFolder2.FullPath;
            reportFolder.BaseDirectory = reportFolder2.BaseDirectory;
            reportFolder.Status = reportFolder2.Status;
            reportFolder.IsRoot = reportFolder2.IsRoot;

            // copy subfolders
            foreach (ReportFolder subFolder in reportFolder2.Folders)
            {
                // Subfolders are copied recursively into new objects, so the two trees share no
                // folder instances.
                ReportFolder rf = new ReportFolder();
                // Appends to the target's existing Folders and Reports instead of replacing them,
                // so copying into a non-empty folder merges content.
                CopyReportFolder(rf, subFolder);
                reportFolder.Folders.Add(rf);
            }

            // copy reports
            reportFolder.Reports.AddRange(reportFolder2.Reports);
        }
    }
}

using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали для панели  Database
    /// </summary>
    public class DatabaseDetail : Detail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always Database; this class derives from Detail and not DBDetail, so it has no db
            // field.
            get
            {
                return DetailsType.Database;
            }
        }

        /// <summary>
        /// The options array starts null, unlike the lists, so callers must check it before they
        /// read it.
        /// </summary>
        public DatabaseDetail()
        {

        }

        /// <summary>
        /// Options
        /// </summary>
        public string[] options;

        /// <summary>
        ///  database ID
        /// </summary>
        public string database_id = string.Empty;

        /// <summary>
        /// Owner
        /// </summary>
        public string owner = string.Empty;

        /// <summary>
        ///  modified date
        /// </summary>
        public string modify_date = string.Empty;

        /// <summary>
        /// created date
        /// </summary>
        public string create_date = string.Empty;

        /// <summary>
        /// compatibility level
        /// </summary>
        public string compatibility = string.Empty;

        /// <summary>
        /// database size
        /// </summary>
        public string database_size = string.Empty;

        /// <summary>
        /// space available
        /// </summary>
        public string database_space_available = string.Empty;

        /// <summary>
        /// database files
        /// </summary>
        public List<DatabaseFiles> database_files = new List<DatabaseFiles>();

        /// <summary>
        /// last backups
        /// </summary>
        public List<DatabaseLastBackup> last_backup = new List<DatabaseLastBackup>();

        /// <summary>
        /// permissions
        /// </summary>
        public List<string> permissions = new List<string>();

        /// <summary>
        /// External properties
        /// </summary>
        public List<string> ext_properties = new List<string>();
    }

    /// <summary>
    /// Database files
    /// </summary>
    public class DatabaseFiles
    {
        /// <summary>
        /// Every field is set only through the constructor, in the order of its parameters.
        /// </summary>
        public string name;
        public string fileid;
        public string filename;
        public string filegroup;
        public string size;
        public string maxsize;
        public string growth;
        public string usage;

        /// <summary>
        /// The eight arguments are stored as given, with no check; a null stays null.
        /// </summary>
        public DatabaseFiles(string name, string fileid, string filename, string filegroup,
            string size, string maxsize, string growth, string usage)
        {
            this.name = name;
            this.fileid = fileid;
            this.filename = filename;
            this.filegroup = filegroup;
            this.size = size;
            this.maxsize = maxsize;
            this.growth = growth;
            this.usage = usage;
        }
    }

    /// <summary>
    /// Last backup
    /// </summary>
    public class DatabaseLastBackup
    {
        /// <summary>
        /// Holds Log, Diff or Database; any other code leaves it null.
        /// </summary>
        public string type;
        public string database_name;
        public string last_backup;

        /// <summary>
        /// The type code is mapped: "L" becomes Log, "I" becomes Diff and "D" becomes Database. Any
        /// other code, and null too, leaves type null. The match is case-sensitive.
        /// </summary>
        public DatabaseLastBackup(string type, string database_name,
            string last_backup)
        {
            if (type == "L")
                this.type = "Log";
            else if (type == "I")
                this.type = "Diff";
            else if (type == "D")
                this.type = "Database";
            // The database name and the backup time are stored as given, with no parsing.
            this.database_name = database_name;
            this.last_backup = last_backup;
        }
    }
}

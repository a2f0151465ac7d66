/*
 * Describes one report as a data object for XmlSerializer. Name, source path, date, description
 * and extension are written as named XML elements, while runtime state such as status, linked
 * reports, version and audited-system details is marked XmlIgnore. Identity is the Name alone,
 * used in the same way by Equals, GetHashCode and CompareTo, so two reports with the same name
 * count as one in sets, dictionaries and sorting. The Processor is chosen from Type the first time
 * it is read.
 */
namespace EllaVan.SQLReportViewer
{
    using EllaVan.SQLReportViewer.ReportingService;
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;

    public class Report : IComparable<Report>, IReport
    {
        private string mName;
        private int mId;
        private string mSourcePath;
        private DateTime mReportDate;
        private string mDescription;
        private string mExtension;
        private string mBaseDirectory;
        private string mSrsRelativePath;
        /// <summary>
        /// Starts as an empty list, so LinkedReports is non-null unless a caller assigns null.
        /// </summary>
        private List<IReport> mLinkedReports = new List<IReport>();
        private bool mIsOnTop;
        /// <summary>
        /// The Has flags and their matching values are set independently; this class does not keep
        /// them in step.
        /// </summary>
        private bool mHasReportVersion;
        private Version mReportVersion;
        private Guid? mReportId;
        private bool mUseTimeFrame;
        private bool mHasAuditedSystem;
        private Guid? mAuditedSystemId;
        private ReportSource mReportSource;
        private Status mStatus;
        private ReportType mType;
        private ReportProcessor mReportProcessor;

        public Report()
        {
        }

        /// <summary>
        /// Id has no XmlElement attribute, so XmlSerializer writes it under its property name, like
        /// the other unattributed public read-write properties here.
        /// </summary>
        public int Id
        {
            get
            {
                return this.mId;
            }
            set
            {
                this.mId = value;
            }
        }

        [XmlElement(ElementName="Name")]
        public string Name
        {
            get
            {
                return this.mName;
            }
            set
            {
                this.mName = value;
            }
        }

        /// <summary>
        /// A read-only view of Name with XML name escapes undone: a stored Name of
        /// "Sales_x0020_Report" displays as "Sales Report".
        /// </summary>
        [XmlElement(ElementName="DislayName")]
        public string DisplayName
        {
            get
            {
                return XmlConvert.DecodeName(this.mName);
            }
        }

        [XmlElement(ElementName="SourcePath")]
        public string SourcePath
        {
            get
            {
                return this.mSourcePath;
            }
            set
            {
                this.mSourcePath = value;
            }
        }

        [XmlElement(ElementName="ReportDate")]
        public DateTime ReportDate
        {
            get
            {
                return this.mReportDate;
            }
            set
            {
                this.mReportDate = value;
            }
        }

        [XmlElement(ElementName="Description")]
        public string Description
        {
            get
            {
                return this.mDescription;
            }
            set
            {
                this.mDescription = value;
            }
        }

        [XmlElement(ElementName="Extension")]
        public string Extension
        {
            get
            {
                return this.mExtension;
            }
            set
            {
                this.mExtension = value;
            }
        }

        [XmlIgnore]
        public Status Status
        {
            get
            {
                return this.mStatus;
            }
            set
            {
                this.mStatus = value;
            }
        }

        public ReportSource Source
        {
            get
            {
                return this.mReportSource;
            }
            set
            {
                this.mReportSource = value;
            }
        }

        /// <summary>
        /// Orders by Name using the current culture's string comparison; a null Name on this report
        /// or a null argument throws.
        /// </summary>
        public int CompareTo(Report report)
        {
            return this.Name.CompareTo(report.Name);
        }

        public override string ToString()
        {
            return this.Name;
        }

        [XmlIgnore]
        public ReportProcessor Processor
        {
            get
            {
                if (this.mReportProcessor == null)
                {
                    // Snapshot reports get a SnaphotReportProcessor and every other type gets a
                    // plain ReportProcessor. The result is cached, so changing Type after the
                    // first read keeps the earlier processor.
                    this.mReportProcessor = (this.Type == ReportType.Snapshot) ? ((ReportProcessor) new SnaphotReportProcessor()) : new ReportProcessor();
                }
                return this.mReportProcessor;
            }
            set
            {
                this.mReportProcessor = value;
            }
        }

        public override bool Equals(object obj)
        {
            Report report = obj as Report;
            if (report == null)
            {
                return false;
            }
            // Only Name is compared, so reports that differ in every other property are still
            // equal.
            return (report.Name == this.Name);
        }

        public override int GetHashCode()
        {
            // Throws when Name is null, so Name must be set before a report goes into a hash set
            // or dictionary.
            return this.Name.GetHashCode();
        }

        public string BaseDirectory
        {
            get
            {
                return this.mBaseDirectory;
            }
            set
            {
                this.mBaseDirectory = value;
            }
        }

        public string SrsRelativePath
        {
            get
            {
                return this.mSrsRelativePath;
            }
            set
            {
                this.mSrsRelativePath = value;
            }
        }

        /// <summary>
        /// Another name for SourcePath: both read and write the same field, so setting one changes
        /// the other.
        /// </summary>
        public string FullPath
        {
            get
            {
                return this.mSourcePath;
            }
            set
            {
                this.mSourcePath = value;
            }
        }

        public ReportType Type
        {
            get
            {
                return this.mType;
            }
            set
            {
                this.mType = value;
            }
        }

        [XmlIgnore]
        public List<IReport> LinkedReports
        {
            get
            {
                return this.mLinkedReports;
            }
            // The getter hands out the list itself, so a caller adding to it changes this report;
            // assigning replaces the list wholesale.
            set
            {
                this.mLinkedReports = value;
            }
        }

        [XmlIgnore]
        public bool IsOnTop
        {
            get
            {
                return this.mIsOnTop;
            }
            set
            {
                this.mIsOnTop = value;
            }
        }

        [XmlIgnore]
        public bool HasReportVersion
        {
            get
            {
                return this.mHasReportVersion;
            }
            set
            {
                this.mHasReportVersion = value;
            }
        }

        [XmlIgnore]
        public Version ReportVersion
        {
            get
            {
                return this.mReportVersion;
            }
            set
            {
                this.mReportVersion = value;
            }
        }

        [XmlIgnore]
        public Guid? ReportId
        {
            get
            {
                return this.mReportId;
            }
            set
            {
                this.mReportId = value;
            }
        }

        [XmlIgnore]
        public bool UseTimeFrame
        {
            get
            {
                return this.mUseTimeFrame;
            }
            set
            {
                this.mUseTimeFrame = value;
            }
        }

        [XmlIgnore]
        public bool HasAuditedSystem
        {
            get
            {
                return this.mHasAuditedSystem;
            }
            set
            {
                this.mHasAuditedSystem = value;
            }
        }

        [XmlIgnore]
        public Guid? AuditedSystemId
        {
            get
            {
                return this.mAuditedSystemId;
            }
            set
            {
                this.mAuditedSystemId = value;
            }
        }
    }
}

/*
 * Holds the server-side settings for recording, session limits, report mail, user filtering and
 * application filtering, with their default values, as fields and properties that XmlSerializer
 * can read and write. ServerConfiguration is the root: GetAgentConfiguration hands its video,
 * session and application filter objects to a new AgentConfiguration and chooses the user filter
 * by the configurationEnabled flag. MailConfiguration works out report times from a start time and
 * a period in hours and picks the checked recipients. The filter classes keep their entries even
 * while disabled, and expose them through sids or ToString only when the matching flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellavan.UAVR.Common;
using System.Xml.Serialization;
using System.Security.Cryptography;

#pragma warning disable 1591

namespace Configuration
{
    [Serializable]
    public class ServerConfiguration
    {
        public ServerConfiguration()
        {

        }

        /// <summary>
        /// When false, GetAgentConfiguration sends an empty include filter in place of userCfg.
        /// </summary>
        public bool configurationEnabled = true;

        public VideoConfiguration videoCfg = new VideoConfiguration();
        
        public Ellavan.UAVR.Configuration.SessionConfiguration sessionCfg = new Ellavan.UAVR.Configuration.SessionConfiguration();
        
        public MailConfiguration mailCfg = new MailConfiguration();

        public UserFilterConfiguration userCfg = new UserFilterConfiguration();

        public ApplicationFilterConfiguration appFilterCfg = new ApplicationFilterConfiguration();

        public int videoRetentionPeriodDays = 0;

        public bool videoRetentionEnabled = true;

        /// <summary>
        /// GetAgentConfiguration copies this into AgentConfiguration.ConnectPeriod; the default of
        /// 60000 equals that field's own default.
        /// </summary>
        public int sessionReportInterval = 60000;

        /// <summary>
        /// Builds the agent's view of this configuration. The object initializer assigns
        /// references, so the returned object shares videoCfg, sessionCfg, appFilterCfg and, when
        /// enabled, userCfg with this instance, and later changes to them show through. The
        /// initializer replaces the new UserFilterConfiguration made by the bool constructor. With
        /// configurationEnabled false the user filter has useIncludeFilter set and no entries, so
        /// includeAll is false and includeSids is empty.
        /// </summary>
        public Ellavan.UAVR.Configuration.AgentConfiguration GetAgentConfiguration()
        {
            return new Ellavan.UAVR.Configuration.AgentConfiguration(true)
            {
                UserFilterConfiguration = this.configurationEnabled ? this.userCfg : Ellavan.UAVR.Configuration.AgentConfiguration.EmptyFilterConfiguration(),
                VideoConfiguration = this.videoCfg,
                SessionConfiguration = this.sessionCfg,
                ApplicationFilterConfiguration = this.appFilterCfg,
                ConnectPeriod = this.sessionReportInterval
            };
        }

    }

    [Serializable]
    public class MailConfiguration
    {
        /// <summary>
        /// Period between reports in hours, as GetNextSendingTime reads it.
        /// </summary>
        private int reportPeriod;

        /// <summary>
        /// XmlIgnore keeps the TimeSpan out of the XML; it travels as ReportStartTimeString
        /// instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan ReportStartTime;

        private bool isEnabled;

        private bool isAttachDetailsAsCSV;

        private bool isCompressAttachments;

        /// <summary>
        /// Every entry is stored, checked or not; GetRecipients filters by Checked.
        /// </summary>
        public List<MailAddress> MailAddresses = new List<MailAddress>();

        /// <summary>
        /// Defaults: enabled, a one-hour period starting at 07:00, and attachments neither added as
        /// CSV nor compressed.
        /// </summary>
        public MailConfiguration()
        {
            this.IsEnabled = true;
            this.ReportPeriod = 1;
            this.ReportStartTime = TimeSpan.FromHours(7);
            this.AttachDetailsAsCSV = false;
            this.CompressAttachments = false;
        }

        public int ReportPeriod
        {
            get
            {
                return reportPeriod;
            }
            set
            {
                reportPeriod = value;
            }
        }

        /// <summary>
        /// Text form of ReportStartTime for serialization, so seven hours becomes "07:00:00"; the
        /// setter uses TimeSpan.Parse, which throws on text it cannot parse.
        /// </summary>
        public string ReportStartTimeString
        {
            get
            {
                return this.ReportStartTime.ToString();
            }
            set
            {
                this.ReportStartTime = TimeSpan.Parse(value);
            }
        }

        /// <summary>
        /// Returns the latest report slot at or before now. Slots start at ReportStartTime each day
        /// and repeat every ReportPeriod hours until the next day's start. Shifting now back by the
        /// start time makes the slot day begin at midnight, integer division counts whole periods
        /// since then, and the start time is added back. With start 07:00 and a 2-hour period,
        /// 10:30 gives cursor 03:30 and one whole period, so 09:00. 05:00 gives cursor 22:00 the
        /// day before and eleven periods, so 05:00. A ReportPeriod of 0 makes the division throw
        /// DivideByZeroException.
        /// </summary>
        public DateTime GetNextSendingTime(DateTime now)
        {
            var reportPeriod = TimeSpan.FromHours(this.ReportPeriod);
            var reportTime = this.ReportStartTime;

            var cursor = now - reportTime;
            var numPeriods = cursor.TimeOfDay.Ticks / reportPeriod.Ticks;
            return cursor.Date.Add(reportTime).Add(TimeSpan.FromTicks(numPeriods * reportPeriod.Ticks));
        }

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
            }
        }

        public bool AttachDetailsAsCSV
        {
            get
            {
                return isAttachDetailsAsCSV;
            }
            set
            {
                isAttachDetailsAsCSV = value;
            }
        }

        public bool CompressAttachments
        {
            get
            {
                return isCompressAttachments;
            }
            set
            {
                isCompressAttachments = value;
            }
        }

        /// <summary>
        /// Collects the Address of each checked entry in list order. Duplicates are kept, and the
        /// result is a new list, so callers can change it without touching MailAddresses.
        /// </summary>
        public IEnumerable<string> GetRecipients()
        {
            MailAddress mailAddress;
            var result = new List<string>();
            foreach (var item in MailAddresses)
            {
                mailAddress = item;

                if (mailAddress.Checked == false)
                {
                    continue;
                }

                result.Add(mailAddress.Address);
            }

            return result;
        }
    }

    [Serializable]
    public class VideoConfiguration
    {
        /// <summary>
        /// Defaults for a new configuration: recording on, fps of 1, grayscale, and the idle,
        /// bit-loss and keyframe values as set below.
        /// </summary>
        public VideoConfiguration()
        {
            this.recordingEnabled = true;
            this.fps = 1;
            this.idlePeriod = 5000;
            this.bitLoss = 2;
            this.keyframes = 500;
            this.grayscale = true;
        }
        public bool recordingEnabled;

        public double fps;

        public int idlePeriod;

        public int bitLoss;

        public int keyframes;

        public bool grayscale;

        /// <summary>
        /// One "name: value" line per field in a fixed order, using each value's default
        /// formatting.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendLine(string.Format("enabled: {0}",     recordingEnabled));
            sb.AppendLine(string.Format("fps: {0}",         fps             ));
            sb.AppendLine(string.Format("idle_period: {0}", idlePeriod      ));
            sb.AppendLine(string.Format("bit_loss: {0}",    bitLoss         ));
            sb.AppendLine(string.Format("keyframes: {0}",   keyframes       ));
            sb.AppendLine(string.Format("grayscale: {0}",   grayscale       ));

            return sb.ToString();
        }
    }

    /// <summary>
    /// Filter configuration
    /// </summary>
    [Serializable]
    public class UserFilterConfiguration
    {
        public UserFilterConfiguration()
        {
            this.useIncludeFilter = false;
            this.useExcludeFilter = false;
        }
        /// <summary>
        /// When false, includeAll is true and includeSids is empty, whatever includeFilter holds.
        /// </summary>
        public bool useIncludeFilter;

        /// <summary>
        /// When false, excludeSids is empty, whatever excludeFilter holds.
        /// </summary>
        public bool useExcludeFilter;

        public List<UserFilterEntry> includeFilter = new List<UserFilterEntry>();

        public List<UserFilterEntry> excludeFilter = new List<UserFilterEntry>();

        public bool includeAll
        {
            get
            {
                return !this.useIncludeFilter;
            }
        }

        /// <summary>
        /// Builds a new list of each include entry's sid, in order, on every read; changing the
        /// result does not change includeFilter.
        /// </summary>
        public List<string> includeSids
        {
            get
            {
                var result = new List<string>();
                if (this.useIncludeFilter)
                {
                    foreach (UserFilterEntry entry in this.includeFilter)
                    {
                        result.Add(entry.sid);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Same as includeSids but over excludeFilter, gated by useExcludeFilter.
        /// </summary>
        public List<string> excludeSids
        {
            get
            {
                var result = new List<string>();
                if (this.useExcludeFilter)
                {
                    foreach (UserFilterEntry entry in this.excludeFilter)
                    {
                        result.Add(entry.sid);
                    }
                }

                return result;
            }
        }
    }

    /// <summary>
    /// MailConfiguration.GetRecipients returns only entries with Checked set.
    /// </summary>
    [Serializable]
    public class MailAddress
    {
        public string Address;
        public bool Checked;
    }

    [Serializable]
    public class UserFilterEntry
    {
        public string sid;
        public string displayName;
        public string accountName;
        public string schemaType;
    }

    [Serializable]
    public class ApplicationFilterConfiguration
    {
        public ApplicationFilterList includeList = new ApplicationFilterList();
        public ApplicationFilterList excludeList = new ApplicationFilterList();

        /// <summary>
        /// Each list appears through ApplicationFilterList.ToString, so a disabled list shows as
        /// "disabled".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Format("includeList: {0}", this.includeList));
            sb.AppendLine(string.Format("excludeList: {0}", this.excludeList));

            return sb.ToString();
        }
    }

    [Serializable]
    public class ApplicationFilterList
    {
        /// <summary>
        /// When false, ToString prints "disabled" in place of the items.
        /// </summary>
        public bool enabled = false;

        public List<ApplicationFilterItem> appList = new List<ApplicationFilterItem>();

        /// <summary>
        /// Joins the items as "application - windowName" with "; "; an enabled empty list gives an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            var strings = new string[appList.Count];

            for (int i = 0; i < appList.Count; i++)
            {
                strings[i] = appList[i].ToString();
            }

            return enabled ? String.Join("; ", strings) : "disabled";
        }
    }
    /// <summary>
    /// Value type, so an item read out of appList is a copy, independent of the stored one.
    /// </summary>
    [Serializable]
    public struct ApplicationFilterItem
    {
        public string application;
        public string windowName;

        public ApplicationFilterItem(string application, string windowName)
        {
            this.application = application;
            this.windowName = windowName;
        }

        /// <summary>
        /// Null fields format as empty text, so ("app", null) gives "app - ".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} - {1}", this.application, this.windowName);
        }
    }
}

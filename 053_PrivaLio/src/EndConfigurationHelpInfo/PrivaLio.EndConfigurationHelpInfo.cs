/*
 * Holds the texts and images for an end-of-configuration help dialog and shows that dialog.
 * DialogResources is a settable property bag whose one computed value, HoursBeforeReport, is set
 * in its constructor from the current clock. EndConfigurationHelpDialog builds an InfoDialog from
 * a HelpDialogInfo in its constructor, so ShowHelpDialog and IsDoNotShowSelected can be used right
 * after construction. Whether the dialog is modal comes from that info object.
 */
using System;
using System.Windows.Forms;

namespace PrivaLio.EndConfigurationHelpInfo
{
    public class DialogResources
    {
        /// <summary>
        /// Builds 03:00 on the following calendar day and subtracts the current time.
        /// TimeSpan.Hours keeps only the hour component, dropping minutes, and then 1 is added.
        /// Example: at 22:30 the gap is 4h30m, Hours is 4, so the value is 5; at 10:00 the gap is
        /// 17h, giving 18.
        /// </summary>
        public DialogResources()
        {
            DateTime nextReportDate = DateTime.Now.AddDays(1);
            int year = nextReportDate.Year;
            nextReportDate = DateTime.Now.AddDays(1);
            int month = nextReportDate.Month;
            nextReportDate = DateTime.Now.AddDays(1);
            nextReportDate = new DateTime(year, month, nextReportDate.Day, 3, 0, 0);
            long tickDif = nextReportDate.Ticks;
            nextReportDate = DateTime.Now;
            tickDif = tickDif - nextReportDate.Ticks;
            _hoursBeforeReport = new TimeSpan(tickDif).Hours + 1;
        }

        private string _taskName;
        private string _platformName;
        private string _sampleChanges;
        private string _moreInfo;
        private string _managedObjectType;
        private int _hoursBeforeReport;

        private System.Drawing.Image _firstEmail;
        private System.Drawing.Image _taskScheduler;
        private System.Drawing.Image _runButton;

        public System.Drawing.Image RunButton
        {
            get { return _runButton; }
            set { _runButton = value; }
        }

        public System.Drawing.Image TaskScheduler
        {
            get { return _taskScheduler; }
            set { _taskScheduler = value; }
        }

        public System.Drawing.Image FirstEmail
        {
            get { return _firstEmail; }
            set { _firstEmail = value; }
        }

        public string MoreInfo
        {
            get { return _moreInfo; }
            set { _moreInfo = value; }
        }

        public string ManagedObjectType
        {
            get { return _managedObjectType; }
            set { _managedObjectType = value; }
        }

        public string SampleChanges
        {
            get { return _sampleChanges; }
            set { _sampleChanges = value; }
        }

        public string PlatformName
        {
            get { return _platformName; }
            set { _platformName = value; }
        }

        public string TaskName
        {
            get { return _taskName; }
            set { _taskName = value; }
        }

        /// <summary>
        /// Settable, so the value computed in the constructor can be overwritten.
        /// </summary>
        public int HoursBeforeReport
        {
            get { return _hoursBeforeReport; }
            set { _hoursBeforeReport = value; }
        }
    }

    public class EndConfigurationHelpDialog
    {
        private InfoDialog mainInfoDlg;
        private readonly HelpDialogInfo _dialogHelpInfo;

        public EndConfigurationHelpDialog(HelpDialogInfo _dialogHelpInfo)
        {
            this._dialogHelpInfo = _dialogHelpInfo;
            InitClass();
        }

        /// <summary>
        /// A modal show blocks until the dialog closes; a modeless show returns at once.
        /// </summary>
        public void ShowHelpDialog()
        {
            if (_dialogHelpInfo.IsModalDialogBox)
            {
                DialogResult res = mainInfoDlg.ShowDialog();
            }
            else
            {
                mainInfoDlg.Show();
            }

        }

        /// <summary>
        /// Forwards to the InfoDialog created in the constructor.
        /// </summary>
        public bool IsDoNotShowSelected
        {
            get { return mainInfoDlg.IsDoNotShowSelected; }
        }

        /// <summary>
        /// Creates the dialog from the info object's type and resources, then copies its title and
        /// icon onto it.
        /// </summary>
        private void InitClass()
        {
            mainInfoDlg = new InfoDialog(_dialogHelpInfo.DialogType, _dialogHelpInfo.DialogResources);
            mainInfoDlg.Text = _dialogHelpInfo.Title;
            mainInfoDlg.Icon = _dialogHelpInfo.MainIcon;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ellavan.ADA.Common;

namespace ADCR.RestoreWizard
{
    /// <summary>
    /// The restore wizard 002 opens: its pages (period, source, reading the changes, reviewing them)
    /// in one frame with Back, Next, Finish and Cancel, and what the pages gather on the way.
    /// </summary>
    public sealed class Wizard : Form
    {
        /// <summary>The log a restore that did not end keeps; while it exists the pages go on by themselves.</summary>
        public static readonly string RestoreLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ADAudit", "Restore", "PendingRestore.log");

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern int EnableMenuItem(IntPtr hMenu, int wIDEnableItem, int wEnable);

        private readonly List<CTaskInfo> taskInfos;
        private readonly bool licensed;
        private readonly List<WizardPage> pages = new List<WizardPage>();
        private readonly Panel pageFrame = new Panel();
        private readonly Button backButton = new Button();
        private readonly Button nextButton = new Button();
        private readonly Button finishButton = new Button();
        private readonly Button cancelButton = new Button();
        private int currentPage = -1;

        private CTaskInfo taskInfo;
        private DateTime startTime = DateTime.Now.AddDays(-1).Date;
        private DateTime endTime = DateTime.Now.AddDays(-1).Date;
        private DateTime backupTime;
        private DateTime restorePointTime;
        private bool backupSelected;
        private bool restoreConfirmed;
        private bool restoring;
        private string backupPath;
        private string restoreSource;
        private RestoreMode restoreState = RestoreMode.Rollback;
        private List<DateTime> restoreDates = new List<DateTime>();
        private ArrayList selectedItems = new ArrayList();
        private ArrayList excludedItems = new ArrayList();
        private readonly List<string> includedItems = new List<string>();

        public Wizard(IEnumerable<CTaskInfo> taskInfos, bool licensed)
        {
            this.taskInfos = taskInfos.ToList();
            this.licensed = licensed;
            this.taskInfo = this.taskInfos.FirstOrDefault();

            Text = LocalizedResources.RestoreWizardCaption();
            ClientSize = new Size(640, 480);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            cancelButton.Text = "Cancel";
            finishButton.Text = "Finish";
            nextButton.Text = "Next >";
            backButton.Text = "< Back";
            buttons.Controls.AddRange(new Control[] { cancelButton, finishButton, nextButton, backButton });
            pageFrame.Dock = DockStyle.Fill;
            Controls.Add(pageFrame);
            Controls.Add(buttons);

            backButton.Click += OnBackClick;
            nextButton.Click += OnNextClick;
            finishButton.Click += OnNextClick;
            cancelButton.Click += (sender, e) => Close();
        }

        /// <summary>True while a restore that did not end is kept in the restore log.</summary>
        public static bool HasPendingRestore
        {
            get { return File.Exists(RestoreLogPath); }
        }

        public bool IsLicensed
        {
            get { return licensed; }
        }

        public void InitializePages()
        {
            AddPage(new RestoreDatePage());
            AddPage(new RestoreSourcePage());
            AddPage(new RestoreProgressPanel());
            AddPage(new ChangeReviewForm());
            ShowPage(0);
        }

        public IList<WizardPage> GetPages()
        {
            return pages;
        }

        public WizardPage GetCurrentPage()
        {
            return currentPage < 0 ? null : pages[currentPage];
        }

        private void AddPage(WizardPage page)
        {
            page.Dock = DockStyle.Fill;
            page.Visible = false;
            pages.Add(page);
            pageFrame.Controls.Add(page);
        }

        private bool ShowPage(int index)
        {
            if (index < 0 || index >= pages.Count)
            {
                return false;
            }

            var args = new CancelEventArgs();
            pages[index].OnSetActive(args);
            if (args.Cancel)
            {
                return false;
            }

            if (currentPage >= 0)
            {
                pages[currentPage].Visible = false;
            }
            currentPage = index;
            pages[index].Visible = true;
            Trace.TraceInformation("Restore wizard page {0}: {1}", index, pages[index].GetType().Name);
            return true;
        }

        /// <summary>The current page's Next; a page that refuses it stays, with its message shown.</summary>
        public void OnNextClick(object sender, EventArgs e)
        {
            WizardPage page = GetCurrentPage();
            if (page == null)
            {
                return;
            }

            var args = new CancelWithMessageEventArgs();
            page.OnNext(args);
            if (args.Cancel)
            {
                Trace.TraceInformation("Restore wizard stays on {0}: {1}", page.GetType().Name, args.ErrorMessage);
                return;
            }

            if (currentPage == pages.Count - 1)
            {
                var finishing = new CancelEventArgs();
                page.OnFinishing(finishing);
                if (!finishing.Cancel)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
                return;
            }
            ShowPage(currentPage + 1);
        }

        private void OnBackClick(object sender, EventArgs e)
        {
            WizardPage page = GetCurrentPage();
            var args = new CancelWithMessageEventArgs();
            page?.OnBack(args);
            if (!args.Cancel)
            {
                ShowPage(currentPage - 1);
            }
        }

        /// <summary>Back goes one page back; an error or an abort shows what the pages noted and ends on the first page.</summary>
        public void NavigateByAction(ErrorKind kind)
        {
            if (kind == ErrorKind.Back)
            {
                ShowPage(currentPage - 1);
                return;
            }

            string notes = string.Join(Environment.NewLine, includedItems);
            Trace.TraceError("Restore wizard {0}: {1}", kind, notes);
            if (kind != ErrorKind.Abort && notes.Length > 0)
            {
                MessageBox.Show(this, notes, LocalizedResources.RestoreWizardCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            ShowPage(0);
        }

        public void ApplyPageButtons(PageButtons buttons)
        {
            backButton.Enabled = (buttons & PageButtons.Back) != 0 && currentPage > 0;
            nextButton.Enabled = (buttons & PageButtons.Next) != 0;
            finishButton.Enabled = (buttons & PageButtons.Finish) != 0;
            cancelButton.Enabled = (buttons & PageButtons.Cancel) != 0;
        }

        public void EnableCloseButton()
        {
            EnableMenuItem(GetSystemMenu(Handle, false), 61536, 0);
        }

        public bool IsBusy()
        {
            return restoring;
        }

        public List<CTaskInfo> GetTaskInfos() { return taskInfos; }
        public CTaskInfo GetTaskInfo() { return taskInfo; }
        public void SetTaskInfo(CTaskInfo value) { taskInfo = value; }
        public DateTime GetStartTime() { return startTime; }
        public void SetStartTime(DateTime value) { startTime = value; }
        public DateTime GetEndTime() { return endTime; }
        public void SetEndTime(DateTime value) { endTime = value; }
        public DateTime GetBackupTime() { return backupTime; }
        public void SetBackupTime(DateTime value) { backupTime = value; }
        public DateTime GetRestorePointTime() { return restorePointTime; }
        public void SetRestorePointTime(DateTime value) { restorePointTime = value; }
        public bool IsBackupSelected() { return backupSelected; }
        public void SetBackupSelected(bool value) { backupSelected = value; }
        public bool IsRestoreConfirmed() { return restoreConfirmed; }
        public void SetRestoreConfirmed(bool value) { restoreConfirmed = value; }
        public void SetRestoring(bool value) { restoring = value; }
        public string GetBackupPath() { return backupPath; }
        public void SetBackupPath(string value) { backupPath = value; }
        public string GetRestoreSource() { return restoreSource; }
        public void SetRestoreSource(string value) { restoreSource = value; }
        public RestoreMode GetRestoreState() { return restoreState; }
        public void SetRestoreState(RestoreMode value) { restoreState = value; }
        public List<DateTime> GetRestoreDates() { return restoreDates; }
        public void SetRestoreDates(List<DateTime> value) { restoreDates = value; }
        public ArrayList GetSelectedItems() { return selectedItems; }
        public void SetSelectedItems(ArrayList value) { selectedItems = value; }
        public ArrayList GetExcludedItems() { return excludedItems; }
        public void SetExcludedItems(ArrayList value) { excludedItems = value; }
        public List<string> GetIncludedItems() { return includedItems; }
    }
}

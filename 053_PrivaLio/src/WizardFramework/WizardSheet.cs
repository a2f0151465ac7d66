using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PrivaLio.WizardFramework
{
    /// <summary>
    /// This WizardSheet Component Shows a new Wizard Sheet on Screen and handles button Navigation, Page initialisation and so on
    /// The Win32 Wizard with Aero Action consists of different parts. WizardSheet Component shows the entire scene
    /// it shows the header with image and headline and draws the white area where the wizard pages are shown.
    /// Also, the WizardSheet Component handles user interaction and navigates the user through the wizard pages.
    /// </summary>
    public class WizardSheet : Form
    {
        #region Variables

        // current page which is actually displayed
        private WizardPage _page;

        // contains all buttons which user might be using to navigate
        private WizardNavPanel m_btnControlPanel;

        // banner which shows a headline and an image
        private HeaderBanner m_vheader;

        // panel where wizard pages will be shown
        private Panel m_pContent;

        // panel which is an line to separate thw white area and buttons
        private Panel m_pnlLine;

        // list contains all pages ids in the order of appearance
        private List<string> m_ids;

        // panel which holds the content area, the separator line and the buttons
        private Panel m_pnlMain;

        // sorted list, unsorted list wouldn't be possible for that
        private SortedList<string, WizardPage> m_pages;

        // wizard title, always shows wizard version to user
        private string m_strTitle;

        // Indicates if sheet already started - is for rendering only
        private bool m_IsStarted;

        // indicates if a sheet is already loading (check if safe is necesseary when button are placed)
        private bool m_blnIsActive;

        // indicates if sheet fits to all pages, Height and Width of all pages will be checked and wizard Height and width
        // will be corrected
        private bool m_blnFitSheetToPages = true;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Pages are kept twice: m_pages finds a page by its Id, m_ids holds the display order, so
        /// every add or remove has to touch both.
        /// </summary>
        public WizardSheet()
        {
            m_pages = new SortedList<string, WizardPage>();

            m_ids = new List<string>();

            InitializeComponent();
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the execute wizard panel, it is the white part of the sheet
        /// </summary>
        public Panel ContentPanel => m_pContent;

        #endregion Properties

        #region Initialisation

        /// <summary>
        /// Code for initialising all controls of the sheet
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(WizardSheet));
            m_pnlMain = new Panel();
            m_pnlLine = new Panel();
            m_pContent = new Panel();
            m_btnControlPanel = new WizardNavPanel();
            m_vheader = new HeaderBanner();
            m_pnlMain.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            m_pnlMain.Controls.Add(m_pnlLine);
            m_pnlMain.Controls.Add(m_pContent);
            m_pnlMain.Controls.Add(m_btnControlPanel);
            m_pnlMain.Dock = DockStyle.Fill;
            m_pnlMain.Location = new Point(0, 64);
            m_pnlMain.Margin = new Padding(0);
            m_pnlMain.Name = R.S("panel1");
            m_pnlMain.Size = new Size(642, 202);
            m_pnlMain.TabIndex = 6;
            // 
            // panel2
            // 
            m_pnlLine.BackColor = SystemColors.Window;
            m_pnlLine.Dock = DockStyle.Bottom;
            m_pnlLine.Location = new Point(0, 148);
            m_pnlLine.Name = R.S("panel2");
            m_pnlLine.Size = new Size(642, 1);
            m_pnlLine.TabIndex = 7;
            // 
            // m_pContent
            // 
            m_pContent.Dock = DockStyle.Fill;
            m_pContent.Location = new Point(0, 0);
            m_pContent.Margin = new Padding(0);
            m_pContent.Name = R.S("m_pContent");
            m_pContent.Padding = new Padding(14, 14, 14, 20);
            m_pContent.Size = new Size(642, 149);
            m_pContent.TabIndex = 0;
            // 
            // m_btnControlPanel
            // 
            m_btnControlPanel.AutoSize = true;
            m_btnControlPanel.Dock = DockStyle.Bottom;
            m_btnControlPanel.FlowDirection = FlowDirection.RightToLeft;
            m_btnControlPanel.Location = new Point(0, 149);
            m_btnControlPanel.Margin = new Padding(0);
            m_btnControlPanel.Name = R.S("m_btnControlPanel");
            m_btnControlPanel.Padding = new Padding(0, 15, 15, 15);
            m_btnControlPanel.Size = new Size(642, 53);
            m_btnControlPanel.TabIndex = 2;
            m_btnControlPanel.WrapContents = false;
            // 
            // m_vheader
            // 
            m_vheader.BackColor = SystemColors.Window;
            m_vheader.Dock = DockStyle.Top;
            m_vheader.Font = new Font(R.S("Microsoft Sans Serif"), 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            m_vheader.HeadlineText = R.S("Property");
            m_vheader.Location = new Point(0, 0);
            m_vheader.Margin = new Padding(0);
            m_vheader.MaximumSize = new Size(0, 64);
            m_vheader.MinimumSize = new Size(0, 64);
            m_vheader.Name = R.S("m_vheader");
            m_vheader.PageLogo = ((Bitmap)(resources.GetObject(R.S("metroButton1.Image"))));
            m_vheader.Size = new Size(642, 64);
            m_vheader.TabIndex = 7;
            m_vheader.TabStop = false;
            // 
            // WizardSheet
            // 
            ClientSize = new Size(642, 266);
            Controls.Add(m_pnlMain);
            Controls.Add(m_vheader);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Margin = new Padding(0);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = R.S("WizardSheet");
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;
            Load += WizardSheet_Load;
            m_pnlMain.ResumeLayout(false);
            m_pnlMain.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Sizing runs here, not in the constructor, so that every page added before the dialog is
        /// shown counts toward the sheet size.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (m_blnFitSheetToPages)
            {
                AdaptWizardSizeToPageSize();
            }
            StartPosition = FormStartPosition.CenterParent;
            // Enter presses Next and Escape maps to Cancel; Finish is never the accept button even
            // on the last page.
            AcceptButton = m_btnControlPanel.GetNavButton(NavButtonType.Next);
            CancelButton = m_btnControlPanel.GetNavButton(NavButtonType.Cancel);
        }

        /// <summary>
        /// The sheet grows by how far the largest page plus content padding exceeds the current
        /// content area, starting from the ControlFonts minimums. Example: content 642 wide,
        /// padding 14+14, widest page 700 gives Width + (700 + 28 - 642) = Width + 86.
        /// </summary>
        private void AdaptWizardSizeToPageSize()
        {
            Width = ControlFonts.GetWideWidth();
            Height = ControlFonts.GetNarrowWidth();
            var maxPageSize = new Size(ControlFonts.GetWideWidth(), ControlFonts.GetNarrowWidth());
            if (m_pages == null)
            {
                return;
            }
            if (m_ids == null)
            {
                return;
            }
            // Walks m_pages.Count entries through m_ids, so it relies on both collections holding
            // the same number of Ids.
            for (int i = 0; i < m_pages.Count; i++)
            {
                var currentSize = m_pages[m_ids[i]].PreferredSize;
                // Pages reporting an empty preferred size are left out and do not shrink the
                // maximum.
                if (currentSize.IsEmpty)
                {
                    continue;
                }
                if (maxPageSize.Width < currentSize.Width)
                {
                    maxPageSize.Width = currentSize.Width;
                }
                if (maxPageSize.Height < currentSize.Height)
                {
                    maxPageSize.Height = currentSize.Height;
                }
            }
            if (m_pContent == null)
            {
                return;
            }
            // This can be negative, so the sheet may also shrink when the pages are smaller than
            // the content area.
            Width = Width + (maxPageSize.Width
                         + m_pContent.Padding.Horizontal
                         - m_pContent.Width);
            Height = Height + (maxPageSize.Height
                              + m_pContent.Padding.Vertical
                              - m_pContent.Height);
        }

        #endregion Initialisation

        #region Button Enable/ Visible

        /// <summary>
        /// Use this method to enable/ disable for example previous or next button
        /// </summary>
        /// <param name="buttonType"></param>
        /// <param name="enable"></param>
        public void EnableButton(NavButtonType buttonType, bool enable)
        {
            m_btnControlPanel.SetNavButtonEnabled(buttonType, enable);
            // Enabling or disabling Cancel also switches the window's close box, keeping the two
            // ways of cancelling in step.
            if (buttonType == NavButtonType.Cancel)
            {
                SystemMenuHelper.SetCloseButtonEnabled(this, enable);
            }
        }

        /// <summary>
        /// Use this method to hide one or more buttons at the buttom
        /// </summary>
        /// <param name="buttonType">Type of button you want to hide</param>
        /// <param name="enable">true - button visible</param>
        public void VisibleButton(NavButtonType buttonType, bool enable)
        {
            m_btnControlPanel.SetNavButtonVisible(buttonType, enable);
        }

        /// <summary>
        /// Use this methid to set focus to a predefined button like Next button
        /// </summary>
        /// <param name="buttonType">Button which should get focus after page initialisation</param>
        public void FocusButton(NavButtonType buttonType)
        {
            m_btnControlPanel.FocusNavButton(buttonType);
        }

        #endregion Button Enable/ Visible

        #region Manage Sheet

        /// <summary>
        /// Use this method to add a new Wizard Sheet to this Sheet control,
        /// if you add more than one page, the pages are chained together by a next button
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public int AddPage(WizardPage page)
        {
            CheckPage(page);
            // Returns the new page's index, which is the count before the add; -1 only if the Id
            // list did not grow.
            var oldCount = m_ids.Count;
            m_ids.Add(page.Id);
            if (m_ids.Count > oldCount)
            {
                try
                {
                    // SortedList throws on a duplicate Id; the catch removes the Id that was just
                    // appended so the order list and the page map stay in step.
                    m_pages.Add(page.Id, page);
                    UpdateNavigationButtons();
                    UpdateButtonVisibility();
                    return oldCount;
                }
                catch
                {
                    // Remove drops the first matching Id; with a duplicate this is the earlier
                    // entry, not the one just appended.
                    m_ids.Remove(page.Id);
                    throw;
                }
            }
            return -1;
        }

        /// <summary>
        /// If a new wizard sheet page should be added, this methods adds it in behind of the current page in the page
        /// list as next page
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public int AddNextPage(WizardPage page)
        {
            // Inserts right after the active page, so it needs a shown page that is not the last
            // one; with no active page nothing is added and -1 is returned.
            CheckPage(page);
            var oldCount = m_ids.Count;
            int index = -1;
            if (_page != null)
            {
                index = m_ids.IndexOf(_page.Id);
                if (index >= (m_ids.Count - 1))
                {
                    throw new Exception(R.S("WizardSheet_AddNext_Error"));
                }
                m_ids.Insert(index + 1, page.Id);
                if (m_ids.Count > oldCount)
                {
                    try
                    {
                        m_pages.Add(page.Id, page);
                        UpdateNavigationButtons();
                        UpdateButtonVisibility();
                        // The returned value is the old count, not the position where the page was
                        // inserted.
                        return oldCount;
                    }
                    catch
                    {
                        m_ids.Remove(page.Id);
                        throw;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Use this method to remeove one wizard page from wizard sheet
        /// </summary>
        /// <param name="page"></param>
        public void RemovePage(WizardPage page)
        {
            CheckPage(page);
            m_pages.Remove(page.Id);
            m_ids.Remove(page.Id);
        }

        /// <summary>
        /// Remove Wizard page by its index
        /// </summary>
        /// <param name="nIndex">index of valid wizard page</param>
        public void RemovePage(int nIndex)
        {
            // An index outside 0..Count-1 throws before any lookup.
            if (nIndex < 0 || nIndex >= m_ids.Count)
            {
                throw new ArgumentNullException(R.S("WizardSheet_Index_Error"));
            }
            RemovePage(m_pages[m_ids[nIndex]]);
        }

        /// <summary>
        /// Counts wizard pages
        /// </summary>
        /// <returns></returns>
        public int CountPages()
        {
            return m_pages.Count;
        }

        /// <summary>
        /// Get index of actual wizard page
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public int GetPageIndex(WizardPage page)
        {
            CheckPage(page);
            if (!m_ids.Contains(page.Id))
            {
                throw new ArgumentNullException(R.S("WizardSheet_Index_Error"));
            }
            if (!m_pages.ContainsKey(page.Id))
            {
                throw new ArgumentNullException(R.S("WizardSheet_Index_Error"));
            }
            return m_ids.IndexOf(page.Id);
        }

        /// <summary>
        /// Checks if wizard page is a valid object and id is not empty
        /// </summary>
        /// <param name="page"></param>
        public static void CheckPage(WizardPage page)
        {
            if (page == null)
            {
                throw new ArgumentNullException(R.S("WizardSheet_CheckPage_Error"));
            }
            if (string.IsNullOrEmpty(page.Id))
            {
                throw new ArgumentNullException(R.S("WizardSheet_CheckPage_Error"));
            }
        }

        internal void UpdateNavigationButtons()
        {
            // With no active page every check returns false, so Previous and Next start enabled
            // and Finish disabled.
            EnableButton(NavButtonType.Previous, !IsFirstPage(_page));
            EnableButton(NavButtonType.Next, !IsLastPage(_page));
            EnableButton(NavButtonType.Finish, IsLastPage(_page));
            EnableButton(NavButtonType.Cancel, true);
        }

        internal void UpdateButtonVisibility()
        {
            VisibleButton(NavButtonType.Previous, true);
            VisibleButton(NavButtonType.Next, true);
            VisibleButton(NavButtonType.Finish, true);
            VisibleButton(NavButtonType.Cancel, true);
        }

        internal bool IsFirstPage(WizardPage page)
        {
            if (page != null)
            {
                return m_ids.IndexOf(page.Id) == 0;
            }
            return false;
        }

        internal bool IsLastPage(WizardPage page)
        {
            // A single-page wizard is never treated as last, so Finish stays disabled and Next
            // stays enabled for it.
            if (page != null)
            {
                if (m_ids.Count <= 1)
                {
                    return false;
                }
                return m_ids.IndexOf(page.Id) == (m_ids.Count - 1);
            }
            return false;
        }

        internal void ShowPage(WizardPage page)
        {
            CheckPage(page);
            // Only one page is hosted at a time; the earlier page is taken out of the content
            // panel but not disposed.
            m_pContent.Controls.Clear();
            m_pContent.Controls.Add(page);
            // Sized to the content area before docking so the page lays out at its final size from
            // the start.
            page.Size = m_pContent.ClientSize;
            page.Dock = DockStyle.Fill;
            m_vheader.HeadlineText = page.Headline;
            // A page without its own logo keeps whichever logo the banner already shows.
            m_vheader.PageLogo = (page.Logo != null) ? page.Logo : m_vheader.PageLogo;
            _page = page;
            UpdateNavigationButtons();
            UpdateButtonVisibility();
            UpdateTitle();

            // get focus from predefined page
            page.Focus();
        }

        public void UpdateTitle()
        {
            // The title is set only once a page is shown; before that Text keeps its designer
            // value.
            if (_page == null)
            {
                return;
            }
            Text = m_strTitle;
        }

        #endregion Manage Sheet

        #region Get Pages

        public WizardPage ActivePage => _page;

        #endregion Get Pages

        #region Headline

        internal string GetHeadlineText() => m_vheader.HeadlineText;

        internal void SetHeadlineText(string value)
        {
            m_vheader.HeadlineText = value;
        }

        #endregion Headline

        public DialogResult Start(IWin32Window parent)
        {
            if (m_pages == null || m_pages.Count == 0)
            {
                throw new ArgumentNullException(R.S("WizardSheet_Pages_Error"));
            }
            // Pages are activated before the dialog opens; the guard flag keeps the Load handler
            // from doing it a second time.
            ShowDialog_Start();
            if (parent == null)
            {
                return ShowDialog();
            }
            return ShowDialog(parent);
        }

        internal void OnNextClicked(object sender, EventArgs e) => OnNext();

        internal void OnFinishClicked(object sender, EventArgs e) => OnFinish();

        internal void OnCancelClicked(object sender, EventArgs e) => OnCancel();

        internal void OnPreviousClicked(object sender, EventArgs e) => OnPrevious();

        /// <summary>
        /// Navigates to next page in wizard sheet
        /// </summary>
        public void OnNext()
        {
            if (_page != null)
            {
                // Blocks re-entry while a page's Next handling runs, for example a second click
                // while it is busy.
                if (m_blnIsActive)
                {
                    return;
                }
                m_blnIsActive = true;
                try
                {
                    WizardPage nextPage;
                    // The page decides whether leaving is allowed; on false the wizard stays on
                    // the current page.
                    if (_page.ExecuteNext())
                    {
                        nextPage = NextPage;
                        if (nextPage != null)
                        {
                            nextPage.Activate();
                        }
                    }
                }
                finally
                {
                    m_blnIsActive = false;
                }
            }
        }

        public WizardPage NextPage
        {
            get
            {
                if (_page != null)
                {
                    int i = m_ids.IndexOf(_page.Id);
                    if (i < (m_ids.Count - 1))
                    {
                        return m_pages[m_ids[i + 1]];
                    }
                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// Invokes Wizard Page finish action of all pages and closes Wizard Dialog with OK
        /// </summary>
        public virtual void OnFinish()
        {
            // Every page must agree to finish, in display order; the first refusal stops the loop
            // and the dialog stays open.
            for (int i = 0; i < m_pages.Count; i++)
            {
                if (!m_pages[m_ids[i]].ExecuteFinish())
                {
                    return;
                }
            }
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Invokes Wizared Page cancel action and finishes Wizard Dialog
        /// </summary>
        public virtual void OnCancel()
        {
            // A page refusing cancel stops the loop and keeps the dialog open.
            for (int i = 0; i < m_pages.Count; i++)
            {
                if (!m_pages[m_ids[i]].ExecuteCancel())
                {
                    return;
                }
            }
            Close();
        }

        /// <summary>
        /// Navigates to previous wizard page
        /// </summary>
        public void OnPrevious()
        {
            WizardPage a = _page;
            if (_page != null)
            {
                // Only checked, never set here, so Previous is skipped while a Next is running but
                // takes no lock of its own.
                if (m_blnIsActive)
                {
                    return;
                }

                // The page may veto going back by returning false.
                if (a.ExecutePrevious())
                {
                    _ = PreviousPage;
                    if (PreviousPage != null)
                    {
                        PreviousPage.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Gets previous wizard page or null if no previous page exists
        /// </summary>
        public WizardPage PreviousPage
        {
            get
            {
                if (_page != null)
                {
                    int i = m_ids.IndexOf(_page.Id);
                    if (i == 0)
                    {
                        return null;
                    }
                    return m_pages[m_ids[i - 1]];
                }
                return null;
            }
        }

        /// <summary>
        /// Gets or sets dlg title
        /// </summary>
        public string Title
        {
            get { return m_strTitle; }
            set { m_strTitle = value; }
        }

        /// <summary>
        /// Handle escape key. ProcessDialogKey is core overridable member and so we cannot
        /// use KeyboardHandlers attribute in the sheet control.
        /// </summary>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            Keys a = keyData;
            if (a == Keys.Escape)
            {
                // When the guard allows it, the key is consumed here and not passed on to the base
                // dialog key handling; when Cancel is visible but disabled, Escape goes on to the
                // base handling instead.
                if (ShouldClosePropSheetOn_ESCape())
                {
                    OnCancel();
                    return false;
                }
            }
            return base.ProcessDialogKey(keyData);
        }

        private bool ShouldClosePropSheetOn_ESCape()
        {
            // A hidden Cancel still lets Escape close the sheet; a visible one decides by its
            // enabled state.
            if (!m_btnControlPanel.GetNavButton(NavButtonType.Cancel).Visible)
            {
                return true;
            }
            return m_btnControlPanel.GetNavButton(NavButtonType.Cancel).Enabled;
        }

        public bool FitToPages
        {
            get { return m_blnFitSheetToPages; }
            set { m_blnFitSheetToPages = value; }
        }

        private void WizardSheet_Load(object sender, EventArgs e)
        {
            // Initial focus is given to the button row before the first page is activated.
            m_btnControlPanel.Select();
            ShowDialog_Start();
        }

        private void ShowDialog_Start()
        {
            // Start and the Load event both call this; the flag makes the first page activate only
            // once.
            if (m_IsStarted)
            {
                return;
            }
            if (m_pages == null || m_pages.Count == 0)
            {
                throw new ArgumentNullException(R.S("WizardSheet_Pages_Error"));
            }
            // The first page is the first in m_ids order, not in the sorted key order of m_pages.
            _page = m_pages[m_ids[0]];
            _page.Activate();
            UpdateTitle();
            m_IsStarted = true;
        }

        public Padding PagePadding
        {
            get { return m_pContent.Padding; }
            set { m_pContent.Padding = value; }
        }

        public bool HeaderBanner
        {
            get { return m_vheader.Visible; }
            set { m_vheader.Visible = value; }
        }

        public Bitmap HeaderLogo
        {
            get { return m_vheader.PageLogo; }
            set { m_vheader.PageLogo = value; }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}

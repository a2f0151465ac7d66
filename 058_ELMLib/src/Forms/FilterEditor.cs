/*
 * Edits an event-log Filter in a modal dialog. The constructor copies the filter's flag bits,
 * event-type bits, event IDs, text fields and insertion strings into the controls. The checkbox
 * handlers keep the dependent text boxes, panels and buttons enabled or disabled through
 * UpdateControlsState. Insertion strings are added and changed through InsertionStringEditor
 * dialogs, which reject an index already in the list. OK runs ValidateInput and, only if it
 * passes, rebuilds the filter's fields from the controls and closes with DialogResult.OK; Cancel
 * closes without touching the filter. When the full version is off, the scope stays on the
 * repository and the field and insertion-string panels are disabled after a message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PrivaLio;
using RepositoryLib;
using LogonSessionManagement.Events;

namespace ELMLib.Forms
{
    public class FilterEditor : Form
    {
        /// <summary>
        /// The filter being edited, the same object the caller passed in; only OnOkClick writes to
        /// it, so a cancelled dialog leaves it unchanged.
        /// </summary>
        private readonly Filter _filter;
        /// <summary>
        /// Set once the restricted panels have been disabled; DisableFullVersionFeatures writes the
        /// field directly, and setting the property back to false re-enables nothing.
        /// </summary>
        private bool _isFreeVerWindowShowed;
        private IContainer components;
        private Label lblName;
        private TextBox txtName;
        private Label lblDescription;
        private TextBox txtDescription;
        private Button btnOk;
        private Button btnCancel;
        private Label lblEventLog;
        private ComboBox cmbEventLog;
        private TabControl tabControl;
        private TabPage tabGeneral;
        private Label lblInfo;
        private TabPage tabEvent;
        private Label lblEventIdHint;
        private Panel pnlEventTypes;
        private CheckBox chkError;
        private CheckBox chkAuditFailure;
        private CheckBox chkWarning;
        private CheckBox chkInformation;
        private CheckBox chkAuditSuccess;
        private Panel pnlEventFields;
        private TextBox txtComputer;
        private CheckBox chkCategory;
        private TextBox txtUser;
        private TextBox txtCategory;
        private CheckBox chkSource;
        private CheckBox chkComputer;
        private TextBox txtSource;
        private CheckBox chkUser;
        private TextBox txtEventId;
        private CheckBox chkEventId;
        private CheckBox chkEventType;
        private Panel pnlScope;
        private Label lblScope;
        private RadioButton rbRepository;
        private RadioButton rbBoth;
        private RadioButton rbDatabase;
        private TabPage tabInsertionStrings;
        private Panel pnlInsertionStrings;
        private Button btnRemove;
        private ListView lvInsertionStrings;
        private ColumnHeader colIndex;
        private ColumnHeader colMask;
        private Button btnEdit;
        private Button btnAdd;
        private CheckBox chkCritical;
        private CheckBox chkVerbose;
        private CheckBox chkInsertionStrings;
        /// <summary>
        /// Names of other filters; ValidateInput rejects a name that matches any entry ignoring
        /// case, so an empty list accepts any non-blank name.
        /// </summary>
        private List<string> _existingNames = new List<string>();
        /// <summary>
        /// Read only by UpdateControlsState, where it combines with _isFullVersion to choose
        /// between clearing the field checkboxes and enabling their text boxes.
        /// </summary>
        private bool _allowFieldFilters = true;
        private bool _isFullVersion = true;

        /// <summary>
        /// isBasicMode leaves out the extra event-log entry; isFull is applied before any control
        /// is loaded, so the scope buttons and the check-changed handlers already see the right
        /// mode while the filter's values are copied in.
        /// </summary>
        public FilterEditor(Filter filter, bool isBasicMode, bool isFull)
        {
            InitializeComponent();
            IsFullVersion = isFull;
            _filter = filter;
            cmbEventLog.Items.Clear();
            cmbEventLog.Items.Add(ac.iz(1664235483));
            cmbEventLog.Items.AddRange(Rule.DefaultLogNames);
            if (!isBasicMode)
            {
                // Inserting at index 4 needs at least four items already in the list (the leading
                // entry plus three default log names), otherwise the call throws
                // ArgumentOutOfRangeException. OnEventLogChanged compares against this same entry
                // to turn off category and the Verbose and Critical types.
                cmbEventLog.Items.Insert(4, ac.iz(1664235849));
            }
            // A null or empty EventLog shows the same text as the leading combo item.
            cmbEventLog.Text = string.IsNullOrEmpty(_filter.EventLog) ? ac.iz(1664235483) : _filter.EventLog;
            // In the restricted version the IsFullVersion setter has already checked rbRepository,
            // so the stored scope is not loaded.
            if (IsFullVersion)
            {
                rbRepository.Checked = _filter.SaveToRepository;
                rbDatabase.Checked = _filter.SaveToDataBase;
                // The three radio buttons share pnlScope and uncheck each other, so the last true
                // assignment wins: with both flags set, rbRepository and then rbDatabase are
                // checked in turn and rbBoth ends as the only checked one; with only
                // SaveToDataBase set, rbDatabase stays checked.
                rbBoth.Checked = _filter.SaveToRepository && _filter.SaveToDataBase;
            }
            chkEventId.Checked = (_filter.Flags & FilterFlags.FILTER_USE_EVENT_ID) == FilterFlags.FILTER_USE_EVENT_ID;
            chkEventType.Checked = (_filter.Flags & FilterFlags.FILTER_USE_EVENT_TYPE) == FilterFlags.FILTER_USE_EVENT_TYPE;
            // The Event type checkbox stands for two flags: it is checked if either
            // FILTER_USE_EVENT_TYPE or FILTER_USE_LEVEL is set, and OnOkClick writes both flags
            // back from it.
            chkEventType.Checked |= (_filter.Flags & FilterFlags.FILTER_USE_LEVEL) == FilterFlags.FILTER_USE_LEVEL;
            chkCategory.Checked = (_filter.Flags & FilterFlags.FILTER_USE_CATEGORY) == FilterFlags.FILTER_USE_CATEGORY;
            chkSource.Checked = (_filter.Flags & FilterFlags.FILTER_USE_SOURCE) == FilterFlags.FILTER_USE_SOURCE;
            chkUser.Checked = (_filter.Flags & FilterFlags.FILTER_USE_USER) == FilterFlags.FILTER_USE_USER;
            chkComputer.Checked = (_filter.Flags & FilterFlags.FILTER_USE_COMPUTER) == FilterFlags.FILTER_USE_COMPUTER;
            chkInsertionStrings.Checked = (_filter.Flags & FilterFlags.FILTER_USE_STRINGS) == FilterFlags.FILTER_USE_STRINGS;
            chkInformation.Checked = (_filter.EventType & EventType.EVENTLOG_INFORMATION_TYPE) == EventType.EVENTLOG_INFORMATION_TYPE;
            chkWarning.Checked = (_filter.EventType & EventType.EVENTLOG_WARNING_TYPE) == EventType.EVENTLOG_WARNING_TYPE;
            chkError.Checked = (_filter.EventType & EventType.EVENTLOG_ERROR_TYPE) == EventType.EVENTLOG_ERROR_TYPE;
            chkAuditSuccess.Checked = (_filter.EventType & EventType.EVENTLOG_AUDIT_SUCCESS) == EventType.EVENTLOG_AUDIT_SUCCESS;
            chkAuditFailure.Checked = (_filter.EventType & EventType.EVENTLOG_AUDIT_FAILURE) == EventType.EVENTLOG_AUDIT_FAILURE;
            // Critical and Verbose exist only in FullEventType, not among the EventType bits, so
            // they are read from it with a nonzero test.
            chkCritical.Checked = (_filter.FullEventType & NewEventLogRecord.EventTypeList.Critical) != 0;
            chkVerbose.Checked = (_filter.FullEventType & NewEventLogRecord.EventTypeList.Verbose) != 0;
            txtName.Text = _filter.Name;
            txtDescription.Text = _filter.Description;
            var eventIds = string.Empty;
            foreach (var eventId in filter.EventID)
            {
                eventIds = eventIds + eventId + ac.iz(1664235438);
            }
            // Each ID was followed by the separator string, and TrimEnd strips trailing commas; a
            // filter with no IDs leaves an empty string, which is replaced by the fallback text on
            // the next line.
            eventIds = eventIds.TrimEnd(new[] { ',' });
            txtEventId.Text = eventIds.Length > 0 ? eventIds : ac.iz(1664235868);
            txtComputer.Text = _filter.Computer;
            txtUser.Text = _filter.User;
            txtSource.Text = _filter.Source;
            ((Control)txtCategory).Text = _filter.EventCategory.ToString();
            // Each stored insertion string becomes a row with its index as the item text and its
            // mask as the second column, in the filter's order; GetNextInsertionIndex starts from
            // the last row.
            foreach (var insertionString in _filter.InsertionStrings)
            {
                var item = new ListViewItem();
                item.Text = Convert.ToString(insertionString.Index);
                item.SubItems.Add(insertionString.String);
                lvInsertionStrings.Items.Add(item);
            }
            // Runs after every checkbox is loaded; the next line then sets Edit and Remove by
            // selection, and since no row is selected yet, both start disabled.
            UpdateControlsState();
            btnRemove.Enabled = btnEdit.Enabled = lvInsertionStrings.SelectedItems.Count > 0;
        }

        public bool IsFreeVerWindowShowed
        {
            get => _isFreeVerWindowShowed;
            // Setting true disables the restricted panels at once; setting false only clears the
            // flag.
            set
            {
                _isFreeVerWindowShowed = value;
                if (_isFreeVerWindowShowed)
                {
                    DisableFullVersionFeatures();
                }
            }
        }

        /// <summary>
        /// Turning the full version off forces rbRepository on, and OnRepositoryCheckedChanged then
        /// sees it checked and does nothing; turning it on does not re-enable controls that were
        /// already disabled.
        /// </summary>
        public bool IsFullVersion { get => _isFullVersion; set
        {
            if (!value)
            {
                rbRepository.Checked = true;
            }
            _isFullVersion = value;
        } }

        public bool ShowScopeControls { get => pnlScope.Visible; set => pnlScope.Visible = value; }

        /// <summary>
        /// Stores the caller's list reference, so later changes to that list are seen by
        /// ValidateInput.
        /// </summary>
        public List<string> ExistingNames { get => _existingNames; set => _existingNames = value; }

        /// <summary>
        /// Makes each text box and panel follow its checkbox; called from the constructor and from
        /// every check change, so it must not depend on which control fired.
        /// </summary>
        private void UpdateControlsState()
        {
            txtEventId.Enabled = chkEventId.Checked;
            pnlEventTypes.Enabled = chkEventType.Checked;
            // In this branch the field checkboxes are cleared instead, and their text boxes and
            // the insertion-string controls keep their current enabled state.
            if (!_allowFieldFilters && !_isFullVersion)
            {
                chkComputer.Checked = false;
                chkUser.Checked = false;
                chkSource.Checked = false;
                chkCategory.Checked = false;
                chkInsertionStrings.Checked = false;
            }
            else
            {
                txtComputer.Enabled = chkComputer.Checked;
                txtUser.Enabled = chkUser.Checked;
                txtSource.Enabled = chkSource.Checked;
                ((Control)txtCategory).Enabled = chkCategory.Checked;
                UpdateInsertionStringsState();
            }
        }

        /// <summary>
        /// Enables the list and all three buttons with the checkbox, then UpdateInsertionButtons
        /// narrows Edit and Remove down to when a row is selected.
        /// </summary>
        private void UpdateInsertionStringsState()
        {
            lvInsertionStrings.Enabled = chkInsertionStrings.Checked;
            btnAdd.Enabled = chkInsertionStrings.Checked;
            btnRemove.Enabled = chkInsertionStrings.Checked;
            btnEdit.Enabled = chkInsertionStrings.Checked;
            UpdateInsertionButtons();
        }

        /// <summary>
        /// Proposes an index one above the last row's index and raises it until no other row uses
        /// it. Example with rows 1, 3, 2: the last row gives 3; the scan finds 3 in the second row,
        /// moves to 4 and restarts, finds no 4, and returns 4. An empty list gives 1, and a last
        /// row whose text is not a number also gives 1.
        /// </summary>
        private int GetNextInsertionIndex()
        {
            var num = 1;
            if (lvInsertionStrings.Items.Count > 0)
            {
                int.TryParse(lvInsertionStrings.Items[lvInsertionStrings.Items.Count - 1].Text, out num);
                num++;
            }
            if (lvInsertionStrings.Items.Count > 1)
            {
                for (var i = 0; i < lvInsertionStrings.Items.Count - 1; i++)
                {
                    int.TryParse(lvInsertionStrings.Items[i].Text, out var existing);
                    if (existing == num)
                    {
                        num = existing + 1;
                        // Setting i to -1 makes the loop's increment restart the scan at the first
                        // row, because the raised number may match a row already passed.
                        i = -1;
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// Edits the first selected row in place. The loop shows the same editor again until its
        /// index is free or the user cancels.
        /// </summary>
        private void OnEditInsertionString(object sender, EventArgs e)
        {
            if (lvInsertionStrings.SelectedItems.Count == 0)
            {
                return;
            }
            var item = lvInsertionStrings.SelectedItems[0];
            int.TryParse(item.SubItems[0].Text, out var index);
            var editor = new InsertionStringEditor(index, item.SubItems[1].Text);
            while (true)
            {
                if (DialogResult.OK == editor.ShowDialog())
                {
                    // Keeping the row's own index is allowed; only a changed index is checked, and
                    // IsIndexUsed shows its own message before the editor is shown again with the
                    // index field selected.
                    if (editor.Index.ToString() != item.SubItems[0].Text && IsIndexUsed(editor.Index))
                    {
                        editor.SelectIndex();
                        continue;
                    }
                    item.SubItems[0].Text = editor.Index.ToString();
                    item.SubItems[1].Text = editor.StrMask;
                    lvInsertionStrings.Items[item.Index] = item;
                }
                else
                {
                    UpdateInsertionButtons();
                }
                break;
            }
        }

        /// <summary>
        /// Opens the editor with the next free index and appends a row on OK; a taken index shows a
        /// message and reopens the editor, and cancelling adds nothing.
        /// </summary>
        private void OnAddInsertionString(object sender, EventArgs e)
        {
            var editor = new InsertionStringEditor(GetNextInsertionIndex(), ac.iz(1664235483));
            while (true)
            {
                if (DialogResult.OK == editor.ShowDialog())
                {
                    if (IsIndexUsed(editor.Index))
                    {
                        editor.SelectIndex();
                        continue;
                    }
                    var item = new ListViewItem();
                    item.Text = editor.Index.ToString();
                    item.SubItems.Add(editor.StrMask);
                    lvInsertionStrings.Items.Add(item);
                }
                else
                {
                    UpdateInsertionButtons();
                }
                break;
            }
        }

        /// <summary>
        /// Compares the decimal text of index with each row's text, so it matches only rows whose
        /// text has the same form; on a match it shows the error message itself and returns true.
        /// </summary>
        private bool IsIndexUsed(int index)
        {
            foreach (ListViewItem item in lvInsertionStrings.Items)
            {
                if (index.ToString() != item.Text)
                {
                    continue;
                }
                MessageBox.Show(v.gc(), v.gq(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Edit and Remove end up enabled only when a row is selected and the insertion-strings box
        /// is checked; an empty list has no selection, so it leaves them off too.
        /// </summary>
        private void UpdateInsertionButtons()
        {
            var flag = chkInsertionStrings.Checked;
            if (lvInsertionStrings.Items.Count == 0)
            {
                flag = false;
            }
            btnRemove.Enabled = flag;
            btnEdit.Enabled = flag;
            var flag2 = lvInsertionStrings.SelectedItems.Count > 0 && chkInsertionStrings.Checked;
            btnEdit.Enabled = flag2;
            btnRemove.Enabled = flag2;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, each showing its own message:
        /// numeric event IDs, numeric category, non-blank log, non-blank name, non-empty enabled
        /// fields, at least one event type, unique name. Returns true only when all pass.
        /// </summary>
        private bool ValidateInput()
        {
            if (chkEventId.Checked)
            {
                // The text is split on each character of one separator string, each part on
                // another, and every piece must parse as an int; OnEventIdKeyPress filters typed
                // keys, but this check still sees the whole text.
                foreach (var part in txtEventId.Text.Split(ac.iz(1664235876).ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    foreach (var id in part.Split(ac.iz(1664235883).ToCharArray()))
                    {
                        if (!int.TryParse(id, out _))
                        {
                            MessageBox.Show(v.gf(), v.gq(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return false;
                        }
                    }
                }
            }
            if (chkCategory.Checked && !int.TryParse(((Control)txtCategory).Text, out _))
            {
                MessageBox.Show(v.ge(), v.gq(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            if (string.IsNullOrEmpty(cmbEventLog.Text.Trim()))
            {
                MessageBox.Show(v.gd(), v.gq(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            if (string.IsNullOrEmpty(txtName.Text.Trim()))
            {
                MessageBox.Show(v.gh(), v.gq(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            // Collects all enabled but empty field boxes into one flag, so a single message covers
            // them; the computer box is not trimmed before the check, unlike the others.
            var flag = false;
            if (chkCategory.Checked && string.IsNullOrEmpty(((Control)txtCategory).Text.Trim()))
            {
                flag = true;
            }
            if (chkComputer.Checked && string.IsNullOrEmpty(txtComputer.Text))
            {
                flag = true;
            }
            if (chkUser.Checked && string.IsNullOrEmpty(txtUser.Text.Trim()))
            {
                flag = true;
            }
            if (chkSource.Checked && string.IsNullOrEmpty(txtSource.Text.Trim()))
            {
                flag = true;
            }
            if (flag)
            {
                MessageBox.Show(v.gi(), v.gq(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            // An enabled insertion-string filter with no rows is switched off instead of rejected,
            // so OnOkClick then leaves FILTER_USE_STRINGS unset.
            if (chkInsertionStrings.Checked && lvInsertionStrings.Items.Count == 0)
            {
                chkInsertionStrings.Checked = false;
            }
            // flag is false at this point, because a true value returned above; it is reused to
            // record whether any type box is checked.
            if (chkEventType.Checked)
            {
                if (chkError.Checked)
                {
                    flag = true;
                }
                else if (chkInformation.Checked)
                {
                    flag = true;
                }
                else if (chkWarning.Checked)
                {
                    flag = true;
                }
                else if (chkAuditSuccess.Checked)
                {
                    flag = true;
                }
                else if (chkAuditFailure.Checked)
                {
                    flag = true;
                }
                else if (chkCritical.Checked)
                {
                    flag = true;
                }
                else if (chkVerbose.Checked)
                {
                    flag = true;
                }
                if (!flag)
                {
                    MessageBox.Show(v.gg(), v.gq(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            // Find returns null when no entry matches, which passes; any case-insensitive match is
            // reported as a duplicate, including the filter's own current name if the caller left
            // it in the list.
            if (string.IsNullOrEmpty(_existingNames.Find(IsSameName)))
            {
                return true;
            }
            MessageBox.Show(v.ga(), v.gq(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }

        /// <summary>
        /// Writes all control values back to _filter only after ValidateInput passes; a failed
        /// validation leaves the dialog open and the filter untouched.
        /// </summary>
        private void OnOkClick(object sender, EventArgs e)
        {
            if (!ValidateInput())
            {
                return;
            }
            // Flags are rebuilt from NONE, so any bit without a checkbox here is cleared; the
            // Event type box sets both FILTER_USE_EVENT_TYPE and FILTER_USE_LEVEL, matching how
            // the constructor reads them.
            _filter.Flags = FilterFlags.NONE;
            _filter.Flags |= chkEventId.Checked ? FilterFlags.FILTER_USE_EVENT_ID : FilterFlags.NONE;
            _filter.Flags |= chkEventType.Checked ? FilterFlags.FILTER_USE_EVENT_TYPE : FilterFlags.NONE;
            _filter.Flags |= chkEventType.Checked ? FilterFlags.FILTER_USE_LEVEL : FilterFlags.NONE;
            _filter.Flags |= chkCategory.Checked ? FilterFlags.FILTER_USE_CATEGORY : FilterFlags.NONE;
            _filter.Flags |= chkSource.Checked ? FilterFlags.FILTER_USE_SOURCE : FilterFlags.NONE;
            _filter.Flags |= chkUser.Checked ? FilterFlags.FILTER_USE_USER : FilterFlags.NONE;
            _filter.Flags |= chkComputer.Checked ? FilterFlags.FILTER_USE_COMPUTER : FilterFlags.NONE;
            _filter.Flags |= chkInsertionStrings.Checked ? FilterFlags.FILTER_USE_STRINGS : FilterFlags.NONE;
            _filter.Name = txtName.Text;
            _filter.Description = txtDescription.Text;
            _filter.SaveToRepository = (rbRepository.Checked || rbBoth.Checked);
            _filter.SaveToDataBase = (rbDatabase.Checked || rbBoth.Checked);
            // A piece that does not parse after trimming is stored as 0, and if no pieces remain
            // the list gets a single 0, so EventID is never left empty.
            _filter.EventID.Clear();
            foreach (var str in txtEventId.Text.Split(ac.iz(1664235876).ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                _filter.EventID.Add(int.TryParse(str.Trim(), out var num) ? num : 0);
            }
            if (_filter.EventID.Count == 0)
            {
                _filter.EventID.Add(0);
            }
            // Text that does not parse stores category 0.
            _filter.EventCategory = int.TryParse(((Control)txtCategory).Text, out var category) ? category : 0;
            _filter.EventType = EventType.NONE;
            // Keywords has no control in this dialog and is reset to 0 on every save.
            _filter.Keywords = 0UL;
            _filter.FullEventType = 0;
            var levels = new List<string>();
            if (chkInformation.Checked)
            {
                _filter.EventType |= EventType.EVENTLOG_INFORMATION_TYPE;
                // Information sets the Information bit in FullEventType and adds two level entries,
                // where every other type adds one.
                _filter.FullEventType |= NewEventLogRecord.EventTypeList.Information;
                levels.Add(ac.iz(1664235868));
                levels.Add(ac.iz(1664235891));
            }
            if (chkWarning.Checked)
            {
                _filter.EventType |= EventType.EVENTLOG_WARNING_TYPE;
                _filter.FullEventType |= NewEventLogRecord.EventTypeList.Warning;
                levels.Add(ac.iz(1664235899));
            }
            if (chkError.Checked)
            {
                _filter.EventType |= EventType.EVENTLOG_ERROR_TYPE;
                _filter.FullEventType |= NewEventLogRecord.EventTypeList.Error;
                levels.Add(ac.iz(1664235907));
            }
            if (chkAuditSuccess.Checked)
            {
                _filter.EventType |= EventType.EVENTLOG_AUDIT_SUCCESS;
                _filter.FullEventType |= NewEventLogRecord.EventTypeList.AuditSuccess;
                // Audit success and failure add literal level texts, while the other types add
                // texts from the same lookup used elsewhere.
                levels.Add("8");
            }
            if (chkAuditFailure.Checked)
            {
                _filter.EventType |= EventType.EVENTLOG_AUDIT_FAILURE;
                _filter.FullEventType |= NewEventLogRecord.EventTypeList.AuditFaulire;
                levels.Add("16");
            }
            if (chkCritical.Checked)
            {
                _filter.FullEventType |= NewEventLogRecord.EventTypeList.Critical;
                levels.Add(ac.iz(1664235915));
            }
            if (chkVerbose.Checked)
            {
                _filter.FullEventType |= NewEventLogRecord.EventTypeList.Verbose;
                levels.Add(ac.iz(1664235923));
            }
            // Level is the collected entries joined with the separator string, in the order the
            // checks above run; no checked type gives an empty string.
            _filter.Level = string.Join(ac.iz(1664235438), levels.ToArray());
            _filter.Computer = txtComputer.Text;
            _filter.User = txtUser.Text;
            _filter.Source = txtSource.Text;
            _filter.EventLog = cmbEventLog.Text;
            _filter.InsertionStrings.Clear();
            // Rows whose index text does not parse as an int are dropped; each kept row becomes an
            // InsertionString built from its mask and index.
            foreach (ListViewItem item in lvInsertionStrings.Items)
            {
                if (!int.TryParse(item.Text, out var index))
                {
                    continue;
                }
                _filter.InsertionStrings.Add(new InsertionString(item.SubItems[1].Text, index));
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Drops every typed character except digits, control keys such as Backspace, commas and
        /// spaces.
        /// </summary>
        private void OnEventIdKeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && e.KeyChar != ',' && e.KeyChar != ' ')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enables Edit and Remove on any selected row without checking the insertion-strings box,
        /// unlike UpdateInsertionButtons.
        /// </summary>
        private void OnInsertionStringSelected(object sender, EventArgs e)
        {
            btnRemove.Enabled = btnEdit.Enabled = lvInsertionStrings.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Disables the field and insertion-string panels and the database scope choices, then
        /// moves focus back to the name box so focus leaves the panels.
        /// </summary>
        private void DisableFullVersionFeatures()
        {
            pnlInsertionStrings.Enabled = false;
            pnlEventFields.Enabled = false;
            rbDatabase.Enabled = false;
            rbBoth.Enabled = false;
            txtName.Focus();
            _isFreeVerWindowShowed = true;
        }

        /// <summary>
        /// Wired to the Enter event of both restricted panels; in the restricted version, entering
        /// one shows the limit message and disables them.
        /// </summary>
        private void OnRestrictedPanelEnter(object sender, EventArgs e)
        {
            if (!_isFullVersion)
            {
                MessageBox.Show(v.hb(), v.gq(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                DisableFullVersionFeatures();
            }
        }

        /// <summary>
        /// The two names exempted are the ones InitializeComponent gives chkEventId and
        /// chkEventType, so those stay usable in the restricted version. The handler also fires
        /// when the constructor sets Checked, so loading a filter with field flags into a
        /// restricted editor shows the message during construction.
        /// </summary>
        private void OnFilterCheckChanged(object sender, EventArgs e)
        {
            if (!_isFullVersion && ((CheckBox)sender).Name != ac.iz(1664235931) && ((CheckBox)sender).Name != ac.iz(1664235944))
            {
                MessageBox.Show(v.hb(), v.gq(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                DisableFullVersionFeatures();
            }
            UpdateControlsState();
        }

        private void OnGeneralTabClick(object sender, EventArgs e)
        {
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            lblInfo.Text = v.gb();
        }

        private void OnInsertionStringsCheckChanged(object sender, EventArgs e)
        {
            UpdateInsertionStringsState();
        }

        /// <summary>
        /// Only rbRepository is wired here; choosing another scope unchecks it, and in the
        /// restricted version the handler checks it again, shows the limit message and disables the
        /// restricted controls.
        /// </summary>
        private void OnRepositoryCheckedChanged(object sender, EventArgs e)
        {
            if (!rbRepository.Checked && !_isFullVersion)
            {
                rbRepository.Checked = true;
                MessageBox.Show(v.hb(), v.gq(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                DisableFullVersionFeatures();
                UpdateControlsState();
            }
        }

        /// <summary>
        /// When the title contains a certain text, the scope label is replaced as well; the window
        /// title is set in every case.
        /// </summary>
        public void SetTitle(string title)
        {
            if (title.Contains(ac.iz(1664235971)))
            {
                lblScope.Text = ac.iz(1664235987);
            }
            Text = title;
        }

        /// <summary>
        /// Runs on every selection change and ignores a cleared selection. Picking the extra log
        /// entry clears and disables category, Verbose and Critical; picking any other log
        /// re-enables category but always unchecks it.
        /// </summary>
        private void OnEventLogChanged(object sender, EventArgs e)
        {
            if (cmbEventLog.SelectedIndex < 0)
            {
                return;
            }
            if (cmbEventLog.Items[cmbEventLog.SelectedIndex].ToString() == ac.iz(1664235849))
            {
                ((Control)txtCategory).Text = ac.iz(1664235868);
                ((Control)txtCategory).Enabled = false;
                chkCategory.Checked = false;
                chkCategory.Enabled = false;
                chkVerbose.Checked = false;
                chkVerbose.Enabled = false;
                chkCritical.Enabled = false;
                chkCritical.Checked = false;
                return;
            }
            // Verbose and Critical are re-enabled only while the Event type box is checked; they
            // are not re-checked.
            if (chkEventType.Checked)
            {
                chkVerbose.Enabled = true;
                chkCritical.Enabled = true;
            }
            chkCategory.Enabled = true;
            chkCategory.Checked = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the three tabs, applies resources to each control and wires the handlers: check
        /// changes go to OnFilterCheckChanged, panel Enter events to OnRestrictedPanelEnter, the
        /// log combo to OnEventLogChanged and the Repository radio to OnRepositoryCheckedChanged.
        /// Remove deletes the selected row, and the Shown event selects the name text. OK is the
        /// accept button, and Cancel is both the cancel button and sets DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(FilterEditor));
            lblName = new Label();
            txtName = new TextBox();
            lblDescription = new Label();
            txtDescription = new TextBox();
            btnOk = new Button();
            btnCancel = new Button();
            lblEventLog = new Label();
            cmbEventLog = new ComboBox();
            tabControl = new TabControl();
            tabGeneral = new TabPage();
            pnlScope = new Panel();
            lblScope = new Label();
            rbRepository = new RadioButton();
            rbBoth = new RadioButton();
            rbDatabase = new RadioButton();
            lblInfo = new Label();
            tabEvent = new TabPage();
            lblEventIdHint = new Label();
            pnlEventTypes = new Panel();
            chkVerbose = new CheckBox();
            chkCritical = new CheckBox();
            chkError = new CheckBox();
            chkAuditFailure = new CheckBox();
            chkWarning = new CheckBox();
            chkInformation = new CheckBox();
            chkAuditSuccess = new CheckBox();
            pnlEventFields = new Panel();
            txtComputer = new TextBox();
            chkCategory = new CheckBox();
            txtUser = new TextBox();
            txtCategory = new TextBox();
            chkSource = new CheckBox();
            chkComputer = new CheckBox();
            txtSource = new TextBox();
            chkUser = new CheckBox();
            txtEventId = new TextBox();
            chkEventId = new CheckBox();
            chkEventType = new CheckBox();
            tabInsertionStrings = new TabPage();
            pnlInsertionStrings = new Panel();
            chkInsertionStrings = new CheckBox();
            btnRemove = new Button();
            lvInsertionStrings = new ListView();
            colIndex = new ColumnHeader();
            colMask = new ColumnHeader();
            btnEdit = new Button();
            btnAdd = new Button();
            tabControl.SuspendLayout();
            tabGeneral.SuspendLayout();
            pnlScope.SuspendLayout();
            tabEvent.SuspendLayout();
            pnlEventTypes.SuspendLayout();
            pnlEventFields.SuspendLayout();
            tabInsertionStrings.SuspendLayout();
            pnlInsertionStrings.SuspendLayout();
            SuspendLayout();
            resources.ApplyResources(lblName, ac.iz(1664236013));
            lblName.Name = ac.iz(1664236013);
            resources.ApplyResources(txtName, ac.iz(1664236016));
            txtName.Name = ac.iz(1664236016);
            resources.ApplyResources(lblDescription, ac.iz(1664236033));
            lblDescription.Name = ac.iz(1664236033);
            resources.ApplyResources(txtDescription, ac.iz(1664236052));
            txtDescription.Name = ac.iz(1664236052);
            resources.ApplyResources(btnOk, ac.iz(1664236078));
            btnOk.Name = ac.iz(1664236078);
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += new EventHandler(OnOkClick);
            btnCancel.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(btnCancel, ac.iz(1664236085));
            btnCancel.Name = ac.iz(1664236085);
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new EventHandler(OnCancelClick);
            resources.ApplyResources(lblEventLog, ac.iz(1664236088));
            lblEventLog.Name = ac.iz(1664236088);
            cmbEventLog.FormattingEnabled = true;
            resources.ApplyResources(cmbEventLog, ac.iz(1664236107));
            cmbEventLog.Name = ac.iz(1664236107);
            cmbEventLog.SelectedIndexChanged += new EventHandler(OnEventLogChanged);
            tabControl.Controls.Add(tabGeneral);
            tabControl.Controls.Add(tabEvent);
            tabControl.Controls.Add(tabInsertionStrings);
            resources.ApplyResources(tabControl, ac.iz(1664236135));
            tabControl.Name = ac.iz(1664236135);
            tabControl.SelectedIndex = 0;
            tabGeneral.BackColor = SystemColors.Control;
            tabGeneral.Controls.Add(pnlScope);
            tabGeneral.Controls.Add(lblInfo);
            tabGeneral.Controls.Add(lblName);
            tabGeneral.Controls.Add(txtName);
            tabGeneral.Controls.Add(cmbEventLog);
            tabGeneral.Controls.Add(lblDescription);
            tabGeneral.Controls.Add(lblEventLog);
            tabGeneral.Controls.Add(txtDescription);
            resources.ApplyResources(tabGeneral, ac.iz(1664236150));
            tabGeneral.Name = ac.iz(1664236150);
            tabGeneral.Click += new EventHandler(OnGeneralTabClick);
            pnlScope.Controls.Add(lblScope);
            pnlScope.Controls.Add(rbRepository);
            pnlScope.Controls.Add(rbBoth);
            pnlScope.Controls.Add(rbDatabase);
            resources.ApplyResources(pnlScope, ac.iz(1664236167));
            pnlScope.Name = ac.iz(1664236167);
            resources.ApplyResources(lblScope, ac.iz(1664236179));
            lblScope.Name = ac.iz(1664236179);
            resources.ApplyResources(rbRepository, ac.iz(1664236207));
            rbRepository.Name = ac.iz(1664236207);
            rbRepository.TabStop = true;
            rbRepository.UseVisualStyleBackColor = true;
            rbRepository.CheckedChanged += new EventHandler(OnRepositoryCheckedChanged);
            resources.ApplyResources(rbBoth, ac.iz(1664236221));
            rbBoth.Name = ac.iz(1664236221);
            rbBoth.TabStop = true;
            rbBoth.UseVisualStyleBackColor = true;
            resources.ApplyResources(rbDatabase, ac.iz(1664236224));
            rbDatabase.Name = ac.iz(1664236224);
            rbDatabase.TabStop = true;
            rbDatabase.UseVisualStyleBackColor = true;
            resources.ApplyResources(lblInfo, ac.iz(1664236255));
            lblInfo.Name = ac.iz(1664236255);
            tabEvent.BackColor = SystemColors.Control;
            tabEvent.Controls.Add(lblEventIdHint);
            tabEvent.Controls.Add(pnlEventTypes);
            tabEvent.Controls.Add(pnlEventFields);
            tabEvent.Controls.Add(txtEventId);
            tabEvent.Controls.Add(chkEventId);
            tabEvent.Controls.Add(chkEventType);
            resources.ApplyResources(tabEvent, ac.iz(1664236258));
            tabEvent.Name = ac.iz(1664236258);
            resources.ApplyResources(lblEventIdHint, ac.iz(1664236275));
            lblEventIdHint.Name = ac.iz(1664236275);
            pnlEventTypes.Controls.Add(chkVerbose);
            pnlEventTypes.Controls.Add(chkCritical);
            pnlEventTypes.Controls.Add(chkError);
            pnlEventTypes.Controls.Add(chkAuditFailure);
            pnlEventTypes.Controls.Add(chkWarning);
            pnlEventTypes.Controls.Add(chkInformation);
            pnlEventTypes.Controls.Add(chkAuditSuccess);
            resources.ApplyResources(pnlEventTypes, ac.iz(1664236294));
            pnlEventTypes.Name = ac.iz(1664236294);
            resources.ApplyResources(chkVerbose, ac.iz(1664236305));
            chkVerbose.Name = ac.iz(1664236305);
            chkVerbose.UseVisualStyleBackColor = true;
            resources.ApplyResources(chkCritical, ac.iz(1664236334));
            chkCritical.Name = ac.iz(1664236334);
            chkCritical.UseVisualStyleBackColor = true;
            resources.ApplyResources(chkError, ac.iz(1664236346));
            chkError.Name = ac.iz(1664236346);
            chkError.UseVisualStyleBackColor = true;
            resources.ApplyResources(chkAuditFailure, ac.iz(1664236361));
            chkAuditFailure.Name = ac.iz(1664236361);
            chkAuditFailure.UseVisualStyleBackColor = true;
            resources.ApplyResources(chkWarning, ac.iz(1664236385));
            chkWarning.Name = ac.iz(1664236385);
            chkWarning.UseVisualStyleBackColor = true;
            resources.ApplyResources(chkInformation, ac.iz(1664236414));
            chkInformation.Name = ac.iz(1664236414);
            chkInformation.UseVisualStyleBackColor = true;
            resources.ApplyResources(chkAuditSuccess, ac.iz(1664236439));
            chkAuditSuccess.Name = ac.iz(1664236439);
            chkAuditSuccess.UseVisualStyleBackColor = true;
            pnlEventFields.Controls.Add(txtComputer);
            pnlEventFields.Controls.Add(chkCategory);
            pnlEventFields.Controls.Add(txtUser);
            pnlEventFields.Controls.Add(txtCategory);
            pnlEventFields.Controls.Add(chkSource);
            pnlEventFields.Controls.Add(chkComputer);
            pnlEventFields.Controls.Add(txtSource);
            pnlEventFields.Controls.Add(chkUser);
            resources.ApplyResources(pnlEventFields, ac.iz(1664236463));
            pnlEventFields.Name = ac.iz(1664236463);
            pnlEventFields.Enter += new EventHandler(OnRestrictedPanelEnter);
            resources.ApplyResources(txtComputer, ac.iz(1664236477));
            txtComputer.Name = ac.iz(1664236477);
            resources.ApplyResources(chkCategory, ac.iz(1664236490));
            chkCategory.Name = ac.iz(1664236490);
            chkCategory.UseVisualStyleBackColor = true;
            chkCategory.CheckedChanged += new EventHandler(OnFilterCheckChanged);
            resources.ApplyResources(txtUser, ac.iz(1664236518));
            txtUser.Name = ac.iz(1664236518);
            resources.ApplyResources(txtCategory, ac.iz(1664236535));
            ((Control)txtCategory).Name = ac.iz(1664236535);
            resources.ApplyResources(chkSource, ac.iz(1664236548));
            chkSource.Name = ac.iz(1664236548);
            chkSource.UseVisualStyleBackColor = true;
            chkSource.CheckedChanged += new EventHandler(OnFilterCheckChanged);
            resources.ApplyResources(chkComputer, ac.iz(1664236562));
            chkComputer.Name = ac.iz(1664236562);
            chkComputer.UseVisualStyleBackColor = true;
            chkComputer.CheckedChanged += new EventHandler(OnFilterCheckChanged);
            resources.ApplyResources(txtSource, ac.iz(1664236590));
            txtSource.Name = ac.iz(1664236590);
            resources.ApplyResources(chkUser, ac.iz(1664236605));
            chkUser.Name = ac.iz(1664236605);
            chkUser.UseVisualStyleBackColor = true;
            chkUser.CheckedChanged += new EventHandler(OnFilterCheckChanged);
            resources.ApplyResources(txtEventId, ac.iz(1664236621));
            txtEventId.Name = ac.iz(1664236621);
            txtEventId.KeyPress += new KeyPressEventHandler(OnEventIdKeyPress);
            resources.ApplyResources(chkEventId, ac.iz(1664235931));
            chkEventId.Name = ac.iz(1664235931);
            chkEventId.UseVisualStyleBackColor = true;
            chkEventId.CheckedChanged += new EventHandler(OnFilterCheckChanged);
            resources.ApplyResources(chkEventType, ac.iz(1664235944));
            chkEventType.Name = ac.iz(1664235944);
            chkEventType.UseVisualStyleBackColor = true;
            chkEventType.CheckedChanged += new EventHandler(OnFilterCheckChanged);
            tabInsertionStrings.BackColor = SystemColors.Control;
            tabInsertionStrings.Controls.Add(pnlInsertionStrings);
            resources.ApplyResources(tabInsertionStrings, ac.iz(1664236635));
            tabInsertionStrings.Name = ac.iz(1664236635);
            pnlInsertionStrings.Controls.Add(chkInsertionStrings);
            pnlInsertionStrings.Controls.Add(btnRemove);
            pnlInsertionStrings.Controls.Add(lvInsertionStrings);
            pnlInsertionStrings.Controls.Add(btnEdit);
            pnlInsertionStrings.Controls.Add(btnAdd);
            resources.ApplyResources(pnlInsertionStrings, ac.iz(1664236652));
            pnlInsertionStrings.Name = ac.iz(1664236652);
            pnlInsertionStrings.Enter += new EventHandler(OnRestrictedPanelEnter);
            resources.ApplyResources(chkInsertionStrings, ac.iz(1664236667));
            chkInsertionStrings.Name = ac.iz(1664236667);
            chkInsertionStrings.UseVisualStyleBackColor = true;
            chkInsertionStrings.CheckedChanged += new EventHandler(OnInsertionStringsCheckChanged);
            resources.ApplyResources(btnRemove, ac.iz(1664236703));
            btnRemove.Name = ac.iz(1664236703);
            btnRemove.UseVisualStyleBackColor = true;
            btnRemove.Click += delegate (object sender, EventArgs e)
            {
                if (lvInsertionStrings.SelectedItems.Count != 0)
                {
                    lvInsertionStrings.Items.RemoveAt(lvInsertionStrings.SelectedItems[0].Index);
                    UpdateInsertionButtons();
                }
            };
            lvInsertionStrings.Columns.AddRange(new[] { colIndex, colMask });
            lvInsertionStrings.FullRowSelect = true;
            lvInsertionStrings.GridLines = true;
            lvInsertionStrings.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            lvInsertionStrings.HideSelection = false;
            resources.ApplyResources(lvInsertionStrings, ac.iz(1664236714));
            lvInsertionStrings.MultiSelect = false;
            lvInsertionStrings.Name = ac.iz(1664236714);
            lvInsertionStrings.UseCompatibleStateImageBehavior = false;
            lvInsertionStrings.View = View.Details;
            lvInsertionStrings.SelectedIndexChanged += new EventHandler(OnInsertionStringSelected);
            resources.ApplyResources(colIndex, ac.iz(1664236751));
            resources.ApplyResources(colMask, ac.iz(1664236765));
            resources.ApplyResources(btnEdit, ac.iz(1664236780));
            btnEdit.Name = ac.iz(1664236780);
            btnEdit.UseVisualStyleBackColor = true;
            btnEdit.Click += new EventHandler(OnEditInsertionString);
            resources.ApplyResources(btnAdd, ac.iz(1664236793));
            btnAdd.Name = ac.iz(1664236793);
            btnAdd.UseVisualStyleBackColor = true;
            btnAdd.Click += new EventHandler(OnAddInsertionString);
            AcceptButton = btnOk;
            resources.ApplyResources(this, ac.iz(1664235702));
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            Controls.Add(tabControl);
            Controls.Add(btnCancel);
            Controls.Add(btnOk);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = ac.iz(1664236823);
            ShowInTaskbar = false;
            Load += new EventHandler(OnFormLoad);
            Shown += delegate (object sender, EventArgs e)
            {
                txtName.Focus();
                txtName.SelectAll();
            };
            tabControl.ResumeLayout(false);
            tabGeneral.ResumeLayout(false);
            tabGeneral.PerformLayout();
            pnlScope.ResumeLayout(false);
            pnlScope.PerformLayout();
            tabEvent.ResumeLayout(false);
            tabEvent.PerformLayout();
            pnlEventTypes.ResumeLayout(false);
            pnlEventTypes.PerformLayout();
            pnlEventFields.ResumeLayout(false);
            pnlEventFields.PerformLayout();
            tabInsertionStrings.ResumeLayout(false);
            pnlInsertionStrings.ResumeLayout(false);
            pnlInsertionStrings.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Predicate for ValidateInput's Find; both sides are upper-cased, so names differing only
        /// in letter case count as the same.
        /// </summary>
        private bool IsSameName(string name)
        {
            return name.ToUpper() == txtName.Text.ToUpper();
        }
    }
}

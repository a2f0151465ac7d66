/*
 * Lets the user edit a task's user rules on cloned copies of all its rules. The list view shows
 * only rules whose Type is User, and each item's Tag points at its clone. Add, Edit and Remove
 * change rulesCopy and the list together. OK replaces the task's RuleCollection with rulesCopy,
 * including the non-User clones; Cancel just closes without touching it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ELMLib;

namespace EventManager
{
    public class FormRules : Form
    {
        public FormRules(TaskInfo taskInfo)
        {
            InitializeComponent();

            label1.Text = Messages.GetMessage083();

            taskInfo_ = taskInfo;

            // The copy lets edits and removals be discarded on Cancel, since the task's collection
            // is only rewritten in buttonOK_Click.
            rulesCopy = new List<Rule>(taskInfo_.RuleCollection.Count);

            foreach (Rule r in taskInfo_.RuleCollection)
            {
                rulesCopy.Add((Rule)r.Clone());
            }

            AcceptButton = buttonOK;
            CancelButton = buttonCancel;

            // Init view
            FillRules();

            UpdateState();
            // Nothing is selected right after filling, so Edit and Remove start disabled.
            buttonEdit.Enabled = buttonRemove.Enabled = (lvRules.SelectedItems.Count > 0);
        }
        #region Properties
        public bool IsFreeVerWindowShowed
        {
            get { return isFreeVerWindowShowed; }
            set { isFreeVerWindowShowed = value; }
        }
        #endregion            
        #region Methods
        private void FillRules()
        {
            lvRules.Items.Clear();

            foreach (Rule r in rulesCopy)
            {
                if (r.Type == RuleType.User)
                {
                    AddRule(r);
                }
            }

            UpdateState();
        }

        private void AddRule(Rule r)
        {
            ListViewItem item = lvRules.Items.Add(r.Name);
            item.SubItems.Add(r.Description);
            // The alerts column reads "[E]" when alerts use the default admin, the joined
            // addresses (for example "a@x; b@y") when they use their own list, and "N/A" when
            // alerts are off.
            item.SubItems.Add(r.SendAlerts ? r.UseDefaultAdmin ? "[E]" : string.Join("; ", r.AdminEmails.ToArray()) : "N/A");
            item.Tag = r;
            item.Checked = r.Enabled;
        }
        #endregion
        #region Event Handlers
        void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
        void buttonOK_Click(object sender, EventArgs e)
        {
            // Check for enabled rules existence
            bool anyEnabled = false;

            foreach (ListViewItem lvi in lvRules.Items)
            {
                Rule rule = (Rule)lvi.Tag;

                if (rule.Enabled)
                {
                    anyEnabled = true;
                    break;
                }
            }

            // Change the original collection
            taskInfo_.RuleCollection.Clear();
            foreach (Rule r in rulesCopy)
            {
                taskInfo_.RuleCollection.Add(r);
            }

            // The result is No when no listed user rule is checked, but the collection has still
            // been replaced above, so callers get the saved rules either way.
            DialogResult = anyEnabled ? DialogResult.OK : DialogResult.No;

            Close();
        }
        /// <summary>
        /// Edit and Remove are first enabled whenever the list has items, then the selection
        /// handler overrides that, so the final state follows the selection alone.
        /// </summary>
        void UpdateState()
        {
            // Has current rule item
            bool hasItems = true;

            // Has filter items
            bool hasFilterItems = (lvRules.Items.Count != 0);

            if (!hasFilterItems)
            {
                hasItems = false;
            }

            buttonRemove.Enabled = hasItems;
            buttonEdit.Enabled = hasItems;

            // Fake event call
            lvRules_SelectedIndexChanged(null, null);
        }
        /// <summary>
        /// A new rule starts as a User rule with alerts on; it joins rulesCopy and the list only if
        /// the property dialog returns OK.
        /// </summary>
        void buttonAdd_Click(object sender, EventArgs e)
        {
            Rule rule = new Rule();
            rule.SendAlerts = true;
            rule.Type = RuleType.User;

            RuleProp frm = new RuleProp(rule, taskInfo_);
            frm.ExistingNames = GetRulesNames(rulesCopy);
            frm.IsFreeVerWindowShowed = IsFreeVerWindowShowed;

            if (DialogResult.OK == frm.ShowDialog())
            {
                rulesCopy.Add(rule);
                AddRule(rule);
            }

            // The free-version flag is read back even on Cancel, so it carries over to later
            // property dialogs.
            IsFreeVerWindowShowed = frm.IsFreeVerWindowShowed;
            UpdateState();
        }
        void buttonRemove_Click(object sender, EventArgs e)
        {
            if (lvRules.SelectedItems.Count == 0)
            {
                return;
            }

            Rule rule = (Rule)lvRules.SelectedItems[0].Tag;

            rulesCopy.Remove(rule);

            lvRules.Items.Remove(lvRules.SelectedItems[0]);
            UpdateState();
        }
        void buttonEdit_Click(object sender, EventArgs e)
        {
            if (lvRules.SelectedItems.Count == 0)
            {
                return;
            }

            Rule rule = (Rule)lvRules.SelectedItems[0].Tag;
            RuleProp frm = new RuleProp(rule, taskInfo_);

            frm.ExistingNames = GetRulesNames(rulesCopy);
            // The edited rule's own name is dropped so that keeping it unchanged does not count as
            // a duplicate.
            frm.ExistingNames.Remove(rule.Name);
            frm.IsFreeVerWindowShowed = IsFreeVerWindowShowed;

            if (DialogResult.OK == frm.ShowDialog())
            {
                AddRule(rule);
            }
            IsFreeVerWindowShowed = frm.IsFreeVerWindowShowed;

            // Rebuilding from rulesCopy refreshes the name, description and alerts text that the
            // dialog may have changed.
            FillRules();
        }
        /// <summary>
        /// Recomputes the button state when the list is re-enabled while empty.
        /// </summary>
        void lvRules_EnabledChanged(object sender, EventArgs e)
        {
            if (((Control)sender).Enabled && ((ListView)sender).Items.Count == 0)
            {
                UpdateState();
            }
        }
        /// <summary>
        /// ItemCheck fires before the checkbox changes, so the new state comes from e.NewValue; the
        /// rule and each of its including filters take that state.
        /// </summary>
        void lvRules_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            bool bChecked = (e.NewValue == CheckState.Checked);
            ((Rule)lvRules.Items[e.Index].Tag).Enabled = bChecked;

            // Change rule state
            foreach (Filter f in ((Rule)lvRules.Items[e.Index].Tag).IncludingFilters)
            {
                f.Enabled = bChecked;
            }
        }
        void lvRules_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool hasItems = (lvRules.SelectedItems.Count > 0);

            buttonEdit.Enabled = hasItems;
            buttonRemove.Enabled = hasItems;
        }
        #endregion
        #region Service methods
        /// <summary>
        /// Collects the names of every rule in the copy, hidden non-User ones too, so the property
        /// dialog can check for duplicates against all of them.
        /// </summary>
        private List<string> GetRulesNames(List<Rule> rules)
        {
            List<string> result = new List<string>(rules.Count);

            foreach (Rule rule in rules)
            {
                result.Add(rule.Name);
            }

            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        #region Designer
        /// <summary>
        /// The list is sorted ascending, shows checkboxes and allows one selection, which the Edit
        /// and Remove handlers rely on when they read SelectedItems[0].
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormRules));
            lvRules = new ListView();
            columnName = new ColumnHeader();
            columnDescription = new ColumnHeader();
            columnAlerts = new ColumnHeader();
            buttonEdit = new Button();
            buttonRemove = new Button();
            buttonAdd = new Button();
            labelRules = new Label();
            buttonOK = new Button();
            buttonCancel = new Button();
            label1 = new Label();
            SuspendLayout();
            // 
            // lvRules
            // 
            lvRules.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lvRules.CheckBoxes = true;
            lvRules.Columns.AddRange(new ColumnHeader[] { columnName, columnDescription, columnAlerts });
            lvRules.FullRowSelect = true;
            lvRules.GridLines = true;
            lvRules.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            lvRules.HideSelection = false;
            lvRules.Location = new Point(14, 61);
            lvRules.MultiSelect = false;
            lvRules.Name = EncodedStringTable.GetString(-1020375700);
            lvRules.Size = new Size(504, 160);
            lvRules.Sorting = SortOrder.Ascending;
            lvRules.TabIndex = 2;
            lvRules.UseCompatibleStateImageBehavior = false;
            lvRules.View = View.Details;
            lvRules.ItemCheck += new ItemCheckEventHandler(lvRules_ItemCheck);
            lvRules.SelectedIndexChanged += new EventHandler(lvRules_SelectedIndexChanged);
            lvRules.EnabledChanged += new EventHandler(lvRules_EnabledChanged);
            // 
            // columnName
            // 
            columnName.Text = EncodedStringTable.GetString(-1020375716);
            columnName.Width = 140;
            // 
            // columnDescription
            // 
            columnDescription.Text = EncodedStringTable.GetString(-1020375743);
            columnDescription.Width = 191;
            // 
            // columnAlerts
            // 
            columnAlerts.Text = EncodedStringTable.GetString(-1020375757);
            columnAlerts.Width = 149;
            // 
            // buttonEdit
            // 
            buttonEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonEdit.Location = new Point(524, 129);
            buttonEdit.Name = EncodedStringTable.GetString(-1020375774);
            buttonEdit.Size = new Size(102, 23);
            buttonEdit.TabIndex = 5;
            buttonEdit.Text = EncodedStringTable.GetString(-1020375779);
            buttonEdit.UseVisualStyleBackColor = true;
            buttonEdit.Click += new EventHandler(buttonEdit_Click);
            // 
            // buttonRemove
            // 
            buttonRemove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonRemove.Location = new Point(524, 90);
            buttonRemove.Name = EncodedStringTable.GetString(-1020375805);
            buttonRemove.Size = new Size(102, 23);
            buttonRemove.TabIndex = 4;
            buttonRemove.Text = EncodedStringTable.GetString(-1020375556);
            buttonRemove.UseVisualStyleBackColor = true;
            buttonRemove.Click += new EventHandler(buttonRemove_Click);
            // 
            // buttonAdd
            // 
            buttonAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonAdd.Location = new Point(524, 61);
            buttonAdd.Name = EncodedStringTable.GetString(-1020375581);
            buttonAdd.Size = new Size(102, 23);
            buttonAdd.TabIndex = 3;
            buttonAdd.Text = EncodedStringTable.GetString(-1020375597);
            buttonAdd.UseVisualStyleBackColor = true;
            buttonAdd.Click += new EventHandler(buttonAdd_Click);
            // 
            // labelRules
            // 
            labelRules.AutoSize = true;
            labelRules.Location = new Point(11, 43);
            labelRules.Name = EncodedStringTable.GetString(-1020378716);
            labelRules.Size = new Size(40, 15);
            labelRules.TabIndex = 0;
            labelRules.Text = EncodedStringTable.GetString(-1020375610);
            // 
            // buttonOK
            // 
            buttonOK.Location = new Point(446, 238);
            buttonOK.Name = EncodedStringTable.GetString(-1020375002);
            buttonOK.Size = new Size(87, 27);
            buttonOK.TabIndex = 10;
            buttonOK.Text = EncodedStringTable.GetString(-1020375002);
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += new EventHandler(buttonOK_Click);
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(539, 238);
            buttonCancel.Name = EncodedStringTable.GetString(-1020374962);
            buttonCancel.Size = new Size(87, 27);
            buttonCancel.TabIndex = 11;
            buttonCancel.Text = EncodedStringTable.GetString(-1020374962);
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += new EventHandler(buttonCancel_Click);
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            label1.Location = new Point(11, 12);
            label1.Name = EncodedStringTable.GetString(-1020376017);
            label1.Size = new Size(615, 19);
            label1.TabIndex = 1;
            label1.Tag = string.Empty;
            label1.Text = EncodedStringTable.GetString(-1020375628);
            // 
            // FormRules
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(638, 278);
            Controls.Add(label1);
            Controls.Add(lvRules);
            Controls.Add(buttonEdit);
            Controls.Add(buttonCancel);
            Controls.Add(buttonRemove);
            Controls.Add(buttonOK);
            Controls.Add(buttonAdd);
            Controls.Add(labelRules);
            Font = new Font(EncodedStringTable.GetString(-1020375454), 9F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject(EncodedStringTable.GetString(-1020374615));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = EncodedStringTable.GetString(-1020375469);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = EncodedStringTable.GetString(-1020375485);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
        #region Fields
        /// <summary>
        /// The clones being edited; they reach the task only when OK is pressed.
        /// </summary>
        private readonly List<Rule>  rulesCopy;
        private readonly TaskInfo taskInfo_;

        /// <summary>
        /// Passed into each RuleProp dialog and read back afterwards, so the value persists across
        /// dialogs opened from this form.
        /// </summary>
        private bool isFreeVerWindowShowed = false;

        private Button buttonOK;
        private Button buttonCancel;
        private Label labelRules;
        private Button buttonEdit;
        private Button buttonRemove;
        private Button buttonAdd;
        private ListView lvRules;
        private ColumnHeader columnDescription;
        private ColumnHeader columnAlerts;
        private ColumnHeader columnName;
        private Label label1;
        private IContainer components = null;
        #endregion

    }
}

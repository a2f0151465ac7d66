/*
 * Dialog for editing a list of IP ranges. The constructor seeds the list view from initialRanges.
 * The user adds ranges from the two address boxes, with the button or Enter in the end box, and
 * removes selected rows. m_ipRanges follows the rows as they change. After ShowDialog the caller
 * reads IPRanges; OK rebuilds that list from the rows before closing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using sessioninterfaces.DiscoveryControls;
using sessioninterfaces.ComputerCollectionTypes;

namespace EventManager.UI.DiscoveryControls
{
    public class ExcIpRangeForm :  Form
    {
        private ListView listViewIPs;
        private Button buttonOK;
        private Button buttonCancel;
        private Button buttonRemove;
        private Button buttonAdd;
        private IPAddressControl textBoxIpEnd;
        private Label labelEnd;
        private IPAddressControl textBoxIpStart;
        private Label labelStart;
        private ColumnHeader columnStart;
        private ColumnHeader columnEnd;
        private Label labelDescription;

        public ExcIpRangeForm(List<IPRange> initialRanges)
        {
            InitializeComponent();
            // A null list starts the dialog empty; duplicates inside initialRanges are rejected
            // one at a time, each with the duplicate message.
            if (initialRanges != null)
            {
                foreach (var range in initialRanges)
                    AddIpAddrress(range);
            }
            // No row is selected yet, so Remove starts disabled; the list view's selection handler
            // keeps it in step afterwards.
            buttonRemove.Enabled = listViewIPs.SelectedItems.Count > 0;
        }

        private List<IPRange> m_ipRanges = new List<IPRange>();

        public List<IPRange> IPRanges
        {
            get { return m_ipRanges; }
            set { m_ipRanges = value; }
        }

        // Add new IP address to list
        private void OnAddIPAddressClick(object sender, EventArgs e)
        {
            // Built from the raw bytes of both boxes, and IPRange.Validate decides whether the
            // pair is accepted; both boxes are cleared afterwards whether or not the range was
            // added.
            IPRange range = new IPRange(textBoxIpStart.GetAddressBytes(), textBoxIpEnd.GetAddressBytes());
            if (range.Validate())
                AddIpAddrress(range);
            else
            {
                string errMsg = Messages.GetMessage012();
                MessageBox.Show(errMsg, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Clear text
            textBoxIpStart.Text = textBoxIpEnd.Text = String.Empty;
        }

        private void AddIpAddrress(IPRange range)
        {
            //Create item
            ListViewItem item = new ListViewItem(); 
            // Each row shows the start and end addresses and keeps the IPRange in Tag, which
            // Remove and OK read back.
            item.Text = range.StartIP.ToString();
            item.Tag = range;
            //Subitem
            ListViewItem.ListViewSubItem subitem = new ListViewItem.ListViewSubItem(); 
            subitem.Text = range.EndIP.ToString();
            item.SubItems.Add(subitem);

            // Duplicates are found with List.Contains, so the range type's equality decides; the
            // row is built either way but is added only for a new range.
            if (m_ipRanges.Contains(range))
                MessageBox.Show(Messages.GetMessage013(), ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
            {
                listViewIPs.Items.Add(item); //Add it to the location list
                m_ipRanges.Add(range);
            }
        }

        //Remove ip address from the list
        private void OnRemoveIPAddressClick(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewIPs.SelectedItems)
            {
                listViewIPs.Items.Remove(item);
                IPRange range = item.Tag as IPRange;
                if (range != null && m_ipRanges.Contains(range))
                    m_ipRanges.Remove(range);
            }

        }

        //Save list
        private void OnButtonOK(object sender, EventArgs e)
        {
            // Clearing and refilling from the rows makes the result follow the on-screen order.
            m_ipRanges.Clear();
            foreach (ListViewItem item in listViewIPs.Items)
                m_ipRanges.Add((IPRange)item.Tag);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnTextUpEnter(object sender, KeyEventArgs e)
        {
            // Enter adds the range and returns focus to the start box for the next entry; the null
            // sender and args are harmless because the add handler does not read them.
            if (e.KeyCode == Keys.Return)
            {
                OnAddIPAddressClick(null, null);
                textBoxIpStart.Select();
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.listViewIPs = new ListView();
            this.columnStart = new ColumnHeader();
            this.columnEnd = new ColumnHeader();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.buttonRemove = new Button();
            this.buttonAdd = new Button();
            this.labelEnd = new Label();
            this.labelStart = new Label();
            this.labelDescription = new Label();
            this.textBoxIpEnd = new IPAddressControl();
            this.textBoxIpStart = new IPAddressControl();
            this.SuspendLayout();
            // 
            // listViewIPs
            // 
            this.listViewIPs.Columns.AddRange(new ColumnHeader[] {
            this.columnStart,
            this.columnEnd});
            this.listViewIPs.FullRowSelect = true;
            this.listViewIPs.GridLines = true;
            this.listViewIPs.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.listViewIPs.HideSelection = false;
            this.listViewIPs.Location = new Point(14, 69);
            this.listViewIPs.Name = EncodedStringTable.GetString(-1020389769);
            this.listViewIPs.ShowGroups = false;
            this.listViewIPs.Size = new Size(367, 216);
            this.listViewIPs.TabIndex = 4;
            this.listViewIPs.UseCompatibleStateImageBehavior = false;
            this.listViewIPs.View = View.Details;
            this.listViewIPs.SelectedIndexChanged += (sender, e) => buttonRemove.Enabled = listViewIPs.SelectedItems.Count > 0;
            // 
            // columnStart
            // 
            this.columnStart.Text = EncodedStringTable.GetString(-1020389788);
            this.columnStart.Width = 145;
            // 
            // columnEnd
            // 
            this.columnEnd.Text = EncodedStringTable.GetString(-1020389795);
            this.columnEnd.Width = 145;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.Location = new Point(310, 306);
            this.buttonOK.Name = EncodedStringTable.GetString(-1020374458);
            this.buttonOK.Size = new Size(87, 27);
            this.buttonOK.TabIndex = 10;
            this.buttonOK.Text = EncodedStringTable.GetString(-1020375002);
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.OnButtonOK);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(403, 306);
            this.buttonCancel.Name = EncodedStringTable.GetString(-1020374951);
            this.buttonCancel.Size = new Size(87, 27);
            this.buttonCancel.TabIndex = 11;
            this.buttonCancel.Text = EncodedStringTable.GetString(-1020374962);
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonRemove
            // 
            this.buttonRemove.Location = new Point(387, 68);
            this.buttonRemove.Name = EncodedStringTable.GetString(-1020389816);
            this.buttonRemove.Size = new Size(102, 23);
            this.buttonRemove.TabIndex = 5;
            this.buttonRemove.Text = EncodedStringTable.GetString(-1020375556);
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new EventHandler(this.OnRemoveIPAddressClick);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new Point(388, 39);
            this.buttonAdd.Name = EncodedStringTable.GetString(-1020389831);
            this.buttonAdd.Size = new Size(102, 23);
            this.buttonAdd.TabIndex = 3;
            this.buttonAdd.Text = EncodedStringTable.GetString(-1020389843);
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new EventHandler(this.OnAddIPAddressClick);
            // 
            // labelEnd
            // 
            this.labelEnd.AutoSize = true;
            this.labelEnd.Location = new Point(203, 43);
            this.labelEnd.Name = EncodedStringTable.GetString(-1020389865);
            this.labelEnd.Size = new Size(43, 15);
            this.labelEnd.TabIndex = 2;
            this.labelEnd.Text = EncodedStringTable.GetString(-1020389883);
            // 
            // labelStart
            // 
            this.labelStart.AutoSize = true;
            this.labelStart.Location = new Point(11, 43);
            this.labelStart.Name = EncodedStringTable.GetString(-1020389877);
            this.labelStart.Size = new Size(47, 15);
            this.labelStart.TabIndex = 0;
            this.labelStart.Text = EncodedStringTable.GetString(-1020389637);
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new Point(11, 12);
            this.labelDescription.Name = EncodedStringTable.GetString(-1020378716);
            this.labelDescription.Size = new Size(219, 15);
            this.labelDescription.TabIndex = 1;
            this.labelDescription.Text = EncodedStringTable.GetString(-1020389653);
            // 
            // textBoxIpEnd
            // 
            this.textBoxIpEnd.AllowInternalTab = false;
            this.textBoxIpEnd.AutoHeight = true;
            this.textBoxIpEnd.BackColor = SystemColors.Window;
            this.textBoxIpEnd.BorderStyle = BorderStyle.Fixed3D;
            this.textBoxIpEnd.Cursor = Cursors.IBeam;
            this.textBoxIpEnd.Location = new Point(252, 40);
            this.textBoxIpEnd.Name = EncodedStringTable.GetString(-1020389703);
            this.textBoxIpEnd.ReadOnly = false;
            this.textBoxIpEnd.Size = new Size(129, 23);
            this.textBoxIpEnd.TabIndex = 2;
            this.textBoxIpEnd.Text = EncodedStringTable.GetString(-1020389741);
            this.textBoxIpEnd.KeyUp += new KeyEventHandler(this.OnTextUpEnter);
            // 
            // textBoxIpStart
            // 
            this.textBoxIpStart.AllowInternalTab = false;
            this.textBoxIpStart.AutoHeight = true;
            this.textBoxIpStart.BackColor = SystemColors.Window;
            this.textBoxIpStart.BorderStyle = BorderStyle.Fixed3D;
            this.textBoxIpStart.Cursor = Cursors.IBeam;
            this.textBoxIpStart.Location = new Point(64, 40);
            this.textBoxIpStart.Name = EncodedStringTable.GetString(-1020389755);
            this.textBoxIpStart.ReadOnly = false;
            this.textBoxIpStart.Size = new Size(126, 23);
            this.textBoxIpStart.TabIndex = 1;
            this.textBoxIpStart.Text = EncodedStringTable.GetString(-1020389741);
            // 
            // ExcIpRangeForm
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(502, 345);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.textBoxIpEnd);
            this.Controls.Add(this.labelEnd);
            this.Controls.Add(this.textBoxIpStart);
            this.Controls.Add(this.labelStart);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.listViewIPs);
            this.Font = new Font(EncodedStringTable.GetString(-1020375454), 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = EncodedStringTable.GetString(-1020389511);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = EncodedStringTable.GetString(-1020389548);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}

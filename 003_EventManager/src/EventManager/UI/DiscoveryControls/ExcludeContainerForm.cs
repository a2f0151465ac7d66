/*
 * Dialog that edits a list of directory container paths to exclude. The caller assigns
 * ExcludeContainers before showing the form and reads it back afterwards. Browse opens a container
 * picker with the domain and credentials passed to the constructor, and adds the chosen path
 * unless a case-insensitive match is already listed. Remove deletes the selected row. The remove
 * button is enabled only while the list has focus and has a selection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Collections.Generic;
using PrivaLio;
using EventManager.Utilities;

namespace EventManager.UI.DiscoveryControls
{
   public class ExcludeContainerForm : Form
   {
      #region Private Fields

      private Button ok_button;
      private Button cancel_button;
      private ListView containers_listView;
      private Button remove_button;
      private IContainer components = null;
      private ColumnHeader columnHeader1;
      private Button btAdd;
      private Label lblMessage;
      /// <summary>
      /// The domain and credentials are kept only so they can be passed to the container picker on
      /// each browse.
      /// </summary>
      private readonly string userName;
      private readonly string password;
      private readonly string domainName;
      #endregion

      #region Constructor

      public ExcludeContainerForm(string domain, string userName, string password)
      {
         this.userName = userName;
         this.password = password;
         this.domainName = domain;
         InitializeComponent();
         // These calls must come after InitializeComponent, because both read controls that it
         // creates.
         ListView_AdjustColumnWitdh();
         UpdateButtons();
      }

      #endregion

      #region Public Properties

      /// <summary>
      /// Gets or sets the exclude containers.
      /// </summary>
      /// <value>The exclude containers.</value>
      public HashSet<string> ExcludeContainers
      {
         get
         {            
            // The getter builds a new set on every read, so changes to the returned set never
            // reach the list. The set uses the default case-sensitive comparer; the add path
            // already blocks case-only duplicates.
            HashSet<string> containers = GetHashSet(null);

            foreach (ListViewItem item in containers_listView.Items)
               containers.Add(item.Text);

            return containers;
         }
         set
         {
            // Setting the property replaces every row. A null value makes the foreach throw.
            containers_listView.Items.Clear();

            foreach (string rang in value)
               containers_listView.Items.Add(rang);

            UpdateButtons();
         }
      }

      #endregion

      #region Private Instance Methods

      private static HashSet<string> GetHashSet(System.Collections.Generic.IEnumerable<string> s)
      {
         // A null argument yields an empty set instead of throwing, and the getter relies on this.
         return s == null ? new HashSet<string>() : new HashSet<string>(s);
      }

      private static bool FindItem(ListView.ListViewItemCollection list, string text)
      {
         foreach (ListViewItem item in list)
         {
            // The comparison is ordinal and ignores case, so "OU=Sales" and "ou=sales" count as
            // the same entry.
            if (0 == string.Compare(item.Text, text, StringComparison.OrdinalIgnoreCase)) return true;
         }
         return false;
      }

      #endregion

      #region Private Instance Event Handlers

      private void btAdd_Click(object sender, System.EventArgs e)
      {
         var selectedView = string.Empty;
         // The picker's result goes through ShowBrowseError with the password before it is
         // compared to Ok. selectedView starts empty and receives the picked path through the ref
         // argument.
         bool browsed_ok = (ContainerPicker.ShowBrowseError(ContainerPicker.BrowseForDistinguishedName(this.Handle, Messages.GetMessage005(), Messages.GetMessage004(), domainName, userName, password, ref selectedView), password) == BrowseDialog.BrowseResult.Ok);
         if (browsed_ok)
         {
            // A duplicate shows an error box instead of adding a second row.
            bool bFound = FindItem(this.containers_listView.Items, selectedView);
            if (!bFound)
            {
               this.containers_listView.Items.Add(selectedView);
            }
            else
               MessageBox.Show(Messages.GetMessage045(), ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
         }
         // This runs whatever the browse outcome was, including cancel.
         UpdateButtons();
      }

      private void containers_listView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
      {
         UpdateButtons();
      }

      /// <summary>
      /// Synchronizes the button status.
      /// </summary>
      private void UpdateButtons()
      {
         // Because of the ActiveControl check, the button stays off when the list lacks focus even
         // if a row is selected. The state is refreshed on construction, set, add and selection
         // change, not on focus change.
         remove_button.Enabled = ActiveControl == containers_listView && containers_listView.SelectedItems.Count > 0;
      }

      private void Remove_button_Click(object sender, System.EventArgs e)
      {
         // MultiSelect is false, so this loop removes at most one row.
         foreach (ListViewItem item in containers_listView.SelectedItems)
         {
            this.containers_listView.Items.Remove(item);
         }
      }

      private void ExcludeContainerForm_Resize(object sender, System.EventArgs e)
      {
         ListView_AdjustColumnWitdh();
      }

      private void ListView_AdjustColumnWitdh()
      {
         //adjust column width
         ColumnHeader columnHeader = containers_listView.Columns[0];
         Rectangle containerRect = containers_listView.ClientRectangle;
         // The single column is sized to the client width minus 16, so a client width of 270 gives
         // a 254-pixel column.
         columnHeader.Width = (containerRect.Width) - 16;
      }
      #endregion

      #region Component Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.containers_listView = new System.Windows.Forms.ListView();
         this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
         this.ok_button = new Button();
         this.cancel_button = new Button();
         this.btAdd = new Button();
         this.remove_button = new Button();
         this.lblMessage = new Label();
         this.SuspendLayout();
         // 
         // containers_listView
         // 
         this.containers_listView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
         this.containers_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeader1 });
         this.containers_listView.FullRowSelect = true;
         this.containers_listView.Location = new System.Drawing.Point(14, 37);
         this.containers_listView.MultiSelect = false;
         this.containers_listView.Name = "containers_listView";
         this.containers_listView.Size = new System.Drawing.Size(274, 269);
         this.containers_listView.TabIndex = 0;
         this.containers_listView.UseCompatibleStateImageBehavior = false;
         this.containers_listView.View = System.Windows.Forms.View.Details;
         this.containers_listView.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(containers_listView_ItemSelectionChanged);
         // 
         // columnHeader1
         // 
         this.columnHeader1.Text = EventManager.Utilities.UiStrings.AuditedItem;
         this.columnHeader1.Width = 196;

         // 
         // ok_button
         // 
         this.ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.ok_button.Location = new System.Drawing.Point(216, 328); ;
         this.ok_button.Name = "ok_button";
         this.ok_button.Size = new System.Drawing.Size(87, 27);
         this.ok_button.TabIndex = 10;
         this.ok_button.Text = EventManager.Utilities.Localization.OK();
         this.ok_button.UseVisualStyleBackColor = true;
         // 
         // cancel_button
         // 
         this.cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.cancel_button.Location = new System.Drawing.Point(309, 328);
         this.cancel_button.Name = "cancel_button";
         this.cancel_button.Size = new System.Drawing.Size(87, 27);
         this.cancel_button.TabIndex = 11;
         this.cancel_button.Text = EventManager.Utilities.Localization.Cancel();
         this.cancel_button.UseVisualStyleBackColor = true;
         // 
         // btAdd
         // 
         this.btAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.btAdd.Location = new System.Drawing.Point(294, 37);
         this.btAdd.Name = "btAdd";
         this.btAdd.Size = new System.Drawing.Size(102, 23);
         this.btAdd.TabIndex = 1;
         this.btAdd.Text = EventManager.Utilities.Localization.Browse() + "...";
         this.btAdd.UseVisualStyleBackColor = true;
         this.btAdd.Click += new EventHandler(btAdd_Click);
         // 
         // remove_button
         // 
         this.remove_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.remove_button.Location = new System.Drawing.Point(294, 66);
         this.remove_button.Name = "remove_button";
         this.remove_button.Size = new System.Drawing.Size(102, 23);
         this.remove_button.TabIndex = 2;
         this.remove_button.Text = Localization.Remove();
         this.remove_button.UseVisualStyleBackColor = true;
         this.remove_button.Click += new EventHandler(this.Remove_button_Click);
         // 
         // lblMessage
         // 
         this.lblMessage.AutoSize = true;
         this.lblMessage.Location = new System.Drawing.Point(11, 12);
         this.lblMessage.Name = "lblMessage";
         this.lblMessage.Size = new System.Drawing.Size(328, 15);
         this.lblMessage.TabIndex = 5;
         this.lblMessage.Text = Localization.ExcludeObjectFromScope();
         // 
         // ExcludeContainerForm
         // 
         this.AcceptButton = this.ok_button;
         this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
         this.AutoScaleMode = AutoScaleMode.Font;
         this.CancelButton = this.cancel_button;
         this.ClientSize = new System.Drawing.Size(408, 367);
         this.Controls.Add(this.lblMessage);
         this.Controls.Add(this.remove_button);
         this.Controls.Add(this.btAdd);
         this.Controls.Add(this.cancel_button);
         this.Controls.Add(this.ok_button);
         this.Controls.Add(this.containers_listView);
         this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.MinimumSize = new System.Drawing.Size(399, 393);
         this.Name = "ExcludeContainerForm";
         this.ShowIcon = false;
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = Localization.ExcludeObject();
         this.Resize += new EventHandler(ExcludeContainerForm_Resize);
         this.ResumeLayout(false);
         this.PerformLayout();

      }
      #endregion

      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }
   }
}

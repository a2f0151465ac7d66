/*
 * Shows task profiles in a fixed-size dialog, listed by MPName, and lets the user add, edit or
 * remove them. The caller's list is changed in place, so every add and remove made here also shows
 * in the caller's collection. Each ListViewItem keeps its CTaskInfo in Tag, and the edit and
 * delete handlers read it back from there. When the form is shown it checks the license and closes
 * itself if the license is expired, freeware or unavailable. LogonComparer sorts user records by
 * account type, highest first, then by last logon, earliest first, with zero last-logon values
 * placed last.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using Ellavan.IUT.Library;
using ADInactUserTracker = Ellavan.IUT.Library.ADInactUserTracker;

public sealed class TaskListForm : Form
{
	#region Designer generated code
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.Container components = null;
	private System.Windows.Forms.PictureBox pbIutIcon;
	private System.Windows.Forms.Label lblInfo;
	private System.Windows.Forms.Button btnEdit;
	private System.Windows.Forms.Button btnRemove;
	private System.Windows.Forms.Button buttonCopy;
	private System.Windows.Forms.ListView listView;
	private System.Windows.Forms.ColumnHeader columnHeader;
	private System.Windows.Forms.Label lblProfile;
	private System.Windows.Forms.Button buttonClose;

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if ( disposing && components != null )
		{
			components.Dispose();
		}
		base.Dispose( disposing );
	}

	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( TaskListForm ) );
		this.pbIutIcon = new System.Windows.Forms.PictureBox();
		this.lblInfo = new System.Windows.Forms.Label();
		this.btnEdit = new System.Windows.Forms.Button();
		this.btnRemove = new System.Windows.Forms.Button();
		this.buttonCopy = new System.Windows.Forms.Button();
		this.listView = new System.Windows.Forms.ListView();
		this.columnHeader = new System.Windows.Forms.ColumnHeader();
		this.lblProfile = new System.Windows.Forms.Label();
		this.buttonClose = new System.Windows.Forms.Button();
		((System.ComponentModel.ISupportInitialize)(this.pbIutIcon)).BeginInit();
		this.SuspendLayout();
		// 
		// pbIutIcon
		// 
		this.pbIutIcon.BackColor = System.Drawing.SystemColors.Control;
		this.pbIutIcon.Image = ((System.Drawing.Image)(resources.GetObject( ResourceStrings2.bn( 358482433 ) )));
		this.pbIutIcon.InitialImage = ((System.Drawing.Image)(resources.GetObject( ResourceStrings2.bn( 358482456 ) )));
		this.pbIutIcon.Location = new System.Drawing.Point( 10, 10 );
		this.pbIutIcon.Name = ResourceStrings2.bn( 358482682 );
		this.pbIutIcon.Size = new System.Drawing.Size( 32, 32 );
		this.pbIutIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
		this.pbIutIcon.TabIndex = 33;
		this.pbIutIcon.TabStop = false;
		// 
		// lblInfo
		// 
		this.lblInfo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
		this.lblInfo.Location = new System.Drawing.Point( 50, 15 );
		this.lblInfo.Name = ResourceStrings2.bn( 358482635 );
		this.lblInfo.Size = new System.Drawing.Size( 473, 20 );
		this.lblInfo.TabIndex = 1;
		this.lblInfo.Text = ResourceStrings2.bn( 358482655 );
		// 
		// btnEdit
		// 
		this.btnEdit.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
		this.btnEdit.BackColor = System.Drawing.SystemColors.Control;
		this.btnEdit.Enabled = false;
		this.btnEdit.Font = new System.Drawing.Font( ResourceStrings2.bn( 358489887 ), 9F );
		this.btnEdit.Location = new System.Drawing.Point( 451, 142 );
		this.btnEdit.Name = ResourceStrings2.bn( 358482574 );
		this.btnEdit.Size = new System.Drawing.Size( 83, 23 );
		this.btnEdit.TabIndex = 17;
		this.btnEdit.Text = ResourceStrings2.bn( 358484208 );
		this.btnEdit.UseVisualStyleBackColor = true;
		this.btnEdit.Click += new System.EventHandler( this.buttonEdit_Click );
		// 
		// btnRemove
		// 
		this.btnRemove.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
		this.btnRemove.BackColor = System.Drawing.SystemColors.Control;
		this.btnRemove.Enabled = false;
		this.btnRemove.Font = new System.Drawing.Font( ResourceStrings2.bn( 358489887 ), 9F );
		this.btnRemove.Location = new System.Drawing.Point( 451, 107 );
		this.btnRemove.Name = ResourceStrings2.bn( 358482584 );
		this.btnRemove.Size = new System.Drawing.Size( 83, 23 );
		this.btnRemove.TabIndex = 16;
		this.btnRemove.Text = ResourceStrings2.bn( 358482792 );
		this.btnRemove.UseVisualStyleBackColor = true;
		this.btnRemove.Click += new System.EventHandler( this.btnRemove_Click );
		// 
		// buttonCopy
		// 
		this.buttonCopy.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
		this.buttonCopy.BackColor = System.Drawing.SystemColors.Control;
		this.buttonCopy.Font = new System.Drawing.Font( ResourceStrings2.bn( 358489887 ), 9F );
		this.buttonCopy.Location = new System.Drawing.Point( 451, 79 );
		this.buttonCopy.Name = ResourceStrings2.bn( 358482805 );
		this.buttonCopy.Size = new System.Drawing.Size( 83, 23 );
		this.buttonCopy.TabIndex = 15;
		this.buttonCopy.Text = ResourceStrings2.bn( 358482758 );
		this.buttonCopy.UseVisualStyleBackColor = true;
		this.buttonCopy.Click += new System.EventHandler( this.btnAdd_Click );
		// 
		// listView
		// 
		this.listView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
		this.listView.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] { this.columnHeader } );
		this.listView.FullRowSelect = true;
		this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
		this.listView.HideSelection = false;
		this.listView.Location = new System.Drawing.Point( 12, 80 );
		this.listView.MultiSelect = false;
		this.listView.Name = ResourceStrings2.bn( 358482771 );
		this.listView.Size = new System.Drawing.Size( 433, 270 );
		this.listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
		this.listView.TabIndex = 12;
		this.listView.UseCompatibleStateImageBehavior = false;
		this.listView.View = System.Windows.Forms.View.Details;
		this.listView.ItemSelectionChanged += ( sender, e ) =>
		{
			this.btnRemove.Enabled = this.listView.SelectedItems.Count > 0;
			this.btnEdit.Enabled = this.listView.SelectedItems.Count == 1;
		};
		this.listView.DoubleClick += new System.EventHandler( this.buttonEdit_Click );
		// 
		// columnHeader
		// 
		this.columnHeader.Text = ResourceStrings2.bn( 358497799 );
		this.columnHeader.Width = 107;
		// 
		// lblProfile
		// 
		this.lblProfile.AutoSize = true;
		this.lblProfile.Font = new System.Drawing.Font( ResourceStrings2.bn( 358489887 ), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)) );
		this.lblProfile.Location = new System.Drawing.Point( 9, 62 );
		this.lblProfile.Name = ResourceStrings2.bn( 358482720 );
		this.lblProfile.Size = new System.Drawing.Size( 101, 15 );
		this.lblProfile.TabIndex = 10;
		this.lblProfile.Text = ResourceStrings2.bn( 358482739 );
		// 
		// buttonClose
		// 
		this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
		this.buttonClose.BackColor = System.Drawing.SystemColors.Control;
		this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.buttonClose.Font = new System.Drawing.Font( ResourceStrings2.bn( 358489887 ), 9F );
		this.buttonClose.Location = new System.Drawing.Point( 451, 388 );
		this.buttonClose.Name = ResourceStrings2.bn( 358490094 );
		this.buttonClose.Size = new System.Drawing.Size( 83, 23 );
		this.buttonClose.TabIndex = 30;
		this.buttonClose.Text = ResourceStrings2.bn( 358482699 );
		this.buttonClose.UseVisualStyleBackColor = true;
		this.buttonClose.Click += ( sender, e ) => Close();
		// 
		// TaskListForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF( 7F, 15F );
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.buttonClose;
		this.ClientSize = new System.Drawing.Size( 535, 412 );
		this.Controls.Add( this.buttonClose );
		this.Controls.Add( this.btnEdit );
		this.Controls.Add( this.btnRemove );
		this.Controls.Add( this.buttonCopy );
		this.Controls.Add( this.listView );
		this.Controls.Add( this.lblProfile );
		this.Controls.Add( this.pbIutIcon );
		this.Controls.Add( this.lblInfo );
		this.Font = new System.Drawing.Font( ResourceStrings2.bn( 358489887 ), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)) );
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject( ResourceStrings2.bn( 358482711 ) )));
		this.MaximizeBox = false;
		this.MaximumSize = new System.Drawing.Size( 551, 451 );
		this.MinimumSize = new System.Drawing.Size( 551, 451 );
		this.Name = ResourceStrings2.bn( 358482916 );
		this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = ResourceStrings2.bn( 358482151 );
		this.Shown += new System.EventHandler( this.GridForm_Shown );
		((System.ComponentModel.ISupportInitialize)(this.pbIutIcon)).EndInit();
		this.ResumeLayout( false );
		this.PerformLayout();
	}
	#endregion

	#region TaskInfo Dispatching

	/// <summary>
	/// The caller's list itself, not a copy; Add and Remove calls here change the caller's data.
	/// </summary>
	private readonly System.Collections.Generic.List<CTaskInfo> taskInfos;

	public TaskListForm( System.Collections.Generic.List<CTaskInfo> taskInfos )
	{
		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();

		this.taskInfos = taskInfos;

		// Runs after InitializeComponent, because listView must already exist before items can be
		// added to it.
		PopulateTaskInfoList();
	}

	/// <summary>
	/// Refresh the items collection from the taskInfos collection
	/// </summary>
	private void PopulateTaskInfoList()
	{
		listView.Items.Clear();

		foreach ( CTaskInfo taskInfo in taskInfos )
			AddItem( taskInfo );

		// The header is hidden and there is one column, so it is stretched to fill the list; for
		// example, 433 - 5 gives a width of 428.
		listView.Columns[0].Width = listView.Size.Width - 5;
	}

	/// <summary>
	/// Add new item to the list of tasks
	/// </summary>
	private void AddItem( CTaskInfo taskInfo )
	{
		ListViewItem item = new ListViewItem 
		{ 
			Text = taskInfo.MPName, 
			Tag = taskInfo, 
			ForeColor = MakeItemColor( taskInfo ) 
		};

		listView.Items.Add( item );
	}

	/// <summary>
	/// Handler for "Add" button click
	/// </summary>
	private void btnAdd_Click(object sender, System.EventArgs e)
	{
		// Passing null opens the dialog for a new task; the new task is read back with GetTaskInfo
		// only after OK.
		InactiveTaskForm form = new InactiveTaskForm( null );

		// Validate taskInfo names
		form.Validators.Add( ValidateTaskInfo );

		// Any result other than OK leaves both the collection and the list unchanged.
		if ( DialogResult.OK != form.ShowDialog( this ) )
			return;

		taskInfos.Add( form.GetTaskInfo() );

		AddItem( form.GetTaskInfo() );  // Add the item to the list 
	}

	/// <summary>
	/// handler for "Remove" button click
	/// </summary>
	private void btnRemove_Click(object sender, System.EventArgs e)
	{
		// MultiSelect is false, so this loop runs at most once, and each item asks for its own
		// confirmation.
		foreach ( ListViewItem item in listView.SelectedItems )
			DeleteItem( item );
	}

	/// <summary>
	/// Delete the item from the collection and remove it from the list
	/// </summary>
	private void DeleteItem( ListViewItem item )
	{
		// Any answer other than Yes leaves the disk, the collection and the list untouched.
		if ( MessageBox.Show( Resources.Strings.MessageProfileDeleteConfirmation, ResourceStrings.ErrorCaption(), MessageBoxButtons.YesNo, MessageBoxIcon.Question ) != DialogResult.Yes )
			return;

		CTaskInfo taskInfo = item.Tag as CTaskInfo;
		
		if ( taskInfo != null ) 
		{
			// The file is removed first; if that throws, the memory and list steps are skipped, so
			// the item stays visible and the error is shown.
			try
			{
				// remove to disk
				HelperFunc.RemoveTaskInfo( taskInfo );
				
				// remove form memory
				taskInfos.Remove( taskInfo );
				
				// Remove the item from the list
				listView.Items.Remove( item );
			}
			catch ( Exception ex )
			{
				Trace.TraceError( string.Format( "GridForm.DeleteItem failed: {0}", ex ) );

				MessageBox.Show( "Error removing profile : " + ex.Message, ResourceStrings.ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}
	}

	/// <summary>
	/// Edit a Selected item
	/// </summary>
	private void buttonEdit_Click(object sender, System.EventArgs e)
	{
        // DoubleClick also calls this handler, so this check covers double-clicks on empty space
        // or with no selection.
        if ( 1 != listView.SelectedItems.Count )
            return;

        ListViewItem selected = listView.SelectedItems[0];

		CTaskInfo src = selected.Tag as CTaskInfo;

		if ( src == null ) 
			return;
        
		InactiveTaskForm form = new InactiveTaskForm( src );

		// Validate taskInfo names
		form.Validators.Add( ValidateTaskInfo2 );

		// The dialog is given src itself, so on OK the item is refreshed from that same object.
		bool ok = DialogResult.OK == form.ShowDialog( this );

		if ( ok ) 
		{
			selected.Text = src.MPName;
			selected.ForeColor = MakeItemColor( src );
		} 
		else 
		{
			// On cancel, src is replaced by a fresh copy loaded from its file, in both Tag and the
			// collection. Remove then Add moves the entry to the end of the collection.
			CTaskInfo newTaskInfo = CTaskInfo.LoadTaskInfo( HelperFunc.GetTaskinfoFilePath( src )  );

			selected.Tag = newTaskInfo;

			taskInfos.Remove( src );
			taskInfos.Add( newTaskInfo );
		}
	}

	/// <summary>
	/// Create new Color based on taskinfo
	/// </summary>
	/// <param name="taskInfo">CTaskInfo</param>
	/// <returns>New Color</returns>
	Color MakeItemColor( CTaskInfo taskInfo )
	{
		// Scheduled tasks use normal text colour; unscheduled ones are greyed.
		Color color = taskInfo.bTaskScgeduled ? SystemColors.WindowText : SystemColors.GrayText;
		return color;
	}

    /// <summary>
    /// Check License
    /// </summary>
    private void GridForm_Shown( object sender, EventArgs e )
    {
        bool incorrect = Globals.License.Expired || Globals.License.IsFreeware || Globals.License.IsUnavailable;

        if ( incorrect )
        {
            // Expired is checked before freeware, so a license that is both is reported as
            // expired.
            string message = Globals.License.Expired ? Resources.Strings.TraceLicenseExpired :
                Globals.License.IsFreeware ? Resources.Strings.TraceLicenseFreeware :
                Resources.Strings.TraceLicenseUnavailable;

            Trace.TraceInformation( Logging.LicTracePrefix + message );

            LicenseStatusForm form = new LicenseStatusForm( Globals.License );

            form.ShowDialog();

            // Closing from Shown ends the dialog as soon as the license dialog is dismissed.
            this.Close();
        }
    }

    #region Validation

    /// <summary>
    /// Rejects a new task whose name matches any existing one, ignoring case; for example, "Daily"
    /// clashes with "daily".
    /// </summary>
    private void ValidateTaskInfo( CTaskInfo newTaskInfo )
    {
        CTaskInfo storedTaskInfo = default( CTaskInfo );
        bool bDupName = default( bool );

        foreach ( CTaskInfo taskInfo in taskInfos ) 
        {
            storedTaskInfo = taskInfo;
           
            bDupName = storedTaskInfo.MPName.Equals( newTaskInfo.MPName, StringComparison.OrdinalIgnoreCase );

            if ( !bDupName )
                continue;

            throw new Exception( ResourceStrings.LocalizedString097() );
        }
    }

    /// <summary>
    /// Edit variant: a name match counts only when moGuid differs, so saving a task under its own
    /// unchanged name passes.
    /// </summary>
    private void ValidateTaskInfo2( CTaskInfo newTaskInfo )
    {
        CTaskInfo storedTaskInfo = default( CTaskInfo );
        bool bDupProfile = default( bool );

        foreach ( CTaskInfo taskInfo in taskInfos ) 
        {
            storedTaskInfo = taskInfo;

            bDupProfile =
                //same name &&
                storedTaskInfo.MPName.Equals( newTaskInfo.MPName, StringComparison.OrdinalIgnoreCase ) &&
                // different guids
                !storedTaskInfo.moGuid.Equals( newTaskInfo.moGuid );

            if ( !bDupProfile )
                continue;

            throw new Exception( ResourceStrings.LocalizedString097() );
        }
    }

    #endregion
}
#endregion

public sealed class LogonComparer : IComparer   
{ 
    public int Compare( object x, object y ) 
    { 
        ADInactUserTracker.SUserInfo ui1 = (ADInactUserTracker.SUserInfo)x; 
        ADInactUserTracker.SUserInfo ui2 = (ADInactUserTracker.SUserInfo)y; 

        // A higher AccType sorts first, whatever the logon values are.
        if ( ui1.AccType > ui2.AccType ) return -1; 
        if ( ui1.AccType < ui2.AccType ) return 1; 
        // A nonzero logon sorts before a zero one, and two zero logons compare equal.
        if ( ui1.nlastLogon != 0 ) 
        { 
            if ( ui2.nlastLogon != 0 ) 
            { 
                if ( ui1.nlastLogon == ui2.nlastLogon ) 
                    return 0; 
                else if ( ui1.nlastLogon > ui2.nlastLogon ) 
                    return 1; 
                else if ( ui1.nlastLogon < ui2.nlastLogon ) 
                    return -1; 
            } 
            else 
                return -1; 
        } 
        else 
            return ( ui2.nlastLogon == 0 ) ? 0 : 1; 
        return 0; 
    } 
}

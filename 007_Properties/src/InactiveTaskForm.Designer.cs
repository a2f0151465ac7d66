using System;
using System.Windows.Forms;
using PrivaLio;
using PrivaLio.Controls;
using Ellavan.IUT.Library;

partial class InactiveTaskForm
{
    private System.ComponentModel.IContainer components;

    #region Windows Form Designer generated code

    void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InactiveTaskForm));
        this.OKButton = new Button();
        this._cancelButton = new Button();
        this._autoChk = new CheckBox();
        this._fromAddrLabel = new Label();
        this._onlyAccounts = new TextBox();
        this._adminAddrs = new TextBox();
        this._smtpServer = new TextBox();
        this._workDomain = new TextBox();
        this._inactFor = new Label();
        this._csvMailAttache = new CheckBox();
        this.msk_fromAddr = new MaskedTextBox();
        this._smtpLabel = new Label();
        this._domainLabel = new Label();
        this._smtpPortLabel = new Label();
        this.lblInactDays = new Label();
        this._disableChk = new CheckBox();
        this._testTaskBtn = new Button();
        this._template = new Button();
        this.label7 = new Label();
        this._compChbx = new CheckBox();
        this._passwordChk = new CheckBox();
        this._notifChk = new CheckBox();
        this._deleteChk = new CheckBox();
        this.lbl_sendDisplay = new Label();
        this.label8 = new Label();
        this.lbl_DisableDisp = new Label();
        this.lbl_deleteDisp = new Label();
        this.label4 = new Label();
        this._moveOUChk = new CheckBox();
        this._moveOUBtn = new Button();
        this.lbl_movOUDisp = new Label();
        this.lbl_MoveOU = new Label();
        this._filterOUChk = new CheckBox();
        this._selectOUBtn = new Button();
        this._ouTxtBox = new TextBox();
        this._testServer = new Button();
        this._csvInChbx = new CheckBox();
        this._localAccISpecified = new Label();
        this._tabControl = new TabControl();
        this._TaskTab = new TabPage();
        this._taskName = new TextBox();
        this._taskNameLabel = new Label();
        this._csvFormatChk = new CheckBox();
        this._accountInfoSep = new HLine();
        this._accPasswd = new TextBox();
        this._accountNoteLabel = new Label();
        this._nDaysCtrl = new IntegerTextBox();
        this._accName = new TextBox();
        this._accPassLabel = new Label();
        this._accNameLabel = new Label();
        this._accountInfoLabel = new Label();
        this._ActionsTab = new TabPage();
        this._onceNotifyChk = new CheckBox();
        this._deleteTreeChk = new CheckBox();
        this._numberSendNotif = new IntegerTextBox();
        this._numberdaysDelete = new IntegerTextBox();
        this._numberDaysChangePassw = new IntegerTextBox();
        this._numberDaysDisable = new IntegerTextBox();
        this._numberOU = new IntegerTextBox();
        this._FilteringTab = new TabPage();
        this._advanced = new TabPage();
        this._helpIcon1 = new HelpIcon();
        this._sslImplicitChk = new CheckBox();
        this._sslChk = new CheckBox();
        this.lblPassword = new Label();
        this._smtpPassw = new TextBox();
        this.lblUser = new Label();
        this._smtpUser = new TextBox();
        this._smtpAuth = new CheckBox();
        this._smtpPort = new IntegerTextBox();
        this._helpIcon2 = new HelpIcon();
        this._tabControl.SuspendLayout();
        this._TaskTab.SuspendLayout();
        this._ActionsTab.SuspendLayout();
        this._FilteringTab.SuspendLayout();
        this._advanced.SuspendLayout();
        this.SuspendLayout();
        // 
        // OKButton
        // 
        this.OKButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.OKButton.Location = new System.Drawing.Point(435, 469);
        this.OKButton.Name = "OKButton";
        this.OKButton.Size = new System.Drawing.Size(87, 27);
        this.OKButton.TabIndex = 30;
        this.OKButton.Text = "Save";
        this.OKButton.UseVisualStyleBackColor = true;
        this.OKButton.Click += new System.EventHandler(this.OnOKButtonClick);
        // 
        // _cancelButton
        // 
        this._cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this._cancelButton.Location = new System.Drawing.Point(528, 469);
        this._cancelButton.Name = "CancelButton";
        this._cancelButton.Size = new System.Drawing.Size(87, 27);
        this._cancelButton.TabIndex = 31;
        this._cancelButton.Text = "Cancel";
        this._cancelButton.UseVisualStyleBackColor = true;
        this._cancelButton.Click += new System.EventHandler(this.BtnCancel_Click);
        // 
        // _autoChk
        // 
        this._autoChk.AutoSize = true;
        this._autoChk.Location = new System.Drawing.Point(12, 12);
        this._autoChk.Name = "_autoChk";
        this._autoChk.Size = new System.Drawing.Size(176, 19);
        this._autoChk.TabIndex = 1;
        this._autoChk.Text = "Enable/Disable Automatic task";
        this._autoChk.UseVisualStyleBackColor = true;
        this._autoChk.CheckedChanged += (object obj, EventArgs evt) => this.UpdateUI(this._autoChk.Checked);
        //
        // _fromAddrLabel
        // 
        this._fromAddrLabel.AutoSize = true;
        this._fromAddrLabel.Location = new System.Drawing.Point(6, 43);
        this._fromAddrLabel.Name = "lblUser";
        this._fromAddrLabel.Size = new System.Drawing.Size(89, 15);
        this._fromAddrLabel.TabIndex = 10;
        this._fromAddrLabel.Text = ResourceStrings2.bn(358487766);
        // 
        // _onlyAccounts
        // 
        this._onlyAccounts.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
        this._onlyAccounts.Location = new System.Drawing.Point(195, 10);
        this._onlyAccounts.Name = "_onlyAccounts";
        this._onlyAccounts.Size = new System.Drawing.Size(385, 23);
        this._onlyAccounts.TabIndex = 2;
        // 
        // _adminAddrs
        // 
        this._adminAddrs.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
        this._adminAddrs.Location = new System.Drawing.Point(186, 71);
        this._adminAddrs.Name = "_adminAddrs";
        this._adminAddrs.Size = new System.Drawing.Size(407, 23);
        this._adminAddrs.TabIndex = 5;
        // 
        // _smtpServer
        // 
        this._smtpServer.Location = new System.Drawing.Point(101, 9);
        this._smtpServer.Name = "_smtpServer";
        this._smtpServer.Size = new System.Drawing.Size(279, 23);
        this._smtpServer.TabIndex = 2;
        // 
        // _workDomain
        // 
        this._workDomain.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
        this._workDomain.Location = new System.Drawing.Point(113, 40);
        this._workDomain.Name = "_workDbmain";
        this._workDomain.Size = new System.Drawing.Size(501, 23);
        this._workDomain.TabIndex = 3;
        // 
        // _inactFor
        // 
        this._inactFor.AutoSize = true;
        this._inactFor.Location = new System.Drawing.Point(6, 187);
        this._inactFor.Name = "label9";
        this._inactFor.Size = new System.Drawing.Size(150, 15);
        this._inactFor.TabIndex = 6;
        this._inactFor.Text = ResourceStrings2.bn(358487880);
        // 
        // _csvMailAttache
        // 
        this._csvMailAttache.AutoSize = true;
        this._csvMailAttache.Location = new System.Drawing.Point(9, 12);
        this._csvMailAttache.Name = "_csvMailAttache";
        this._csvMailAttache.Size = new System.Drawing.Size(150, 19);
        this._csvMailAttache.TabIndex = 1;
        this._csvMailAttache.Text = "Filter by Account Name";
        this._csvMailAttache.UseVisualStyleBackColor = true;
        this._csvMailAttache.CheckedChanged += new System.EventHandler(this.OnOnlyInCsvFileCheck);
        // 
        // msk_fromAddr
        // 
        this.msk_fromAddr.Location = new System.Drawing.Point(101, 40);
        this.msk_fromAddr.Name = "msk_fromAddr";
        this.msk_fromAddr.Size = new System.Drawing.Size(279, 23);
        this.msk_fromAddr.TabIndex = 11;
        // 
        // _smtpLabel
        // 
        this._smtpLabel.AutoSize = true;
        this._smtpLabel.Location = new System.Drawing.Point(6, 12);
        this._smtpLabel.Name = "_smtpLabel";
        this._smtpLabel.Size = new System.Drawing.Size(76, 15);
        this._smtpLabel.TabIndex = 1;
        this._smtpLabel.Text = "SMTP server:";
        // 
        // _domainLabel
        // 
        this._domainLabel.AutoSize = true;
        this._domainLabel.Location = new System.Drawing.Point(9, 43);
        this._domainLabel.Name = ResourceStrings2.bn(358488017);
        this._domainLabel.Size = new System.Drawing.Size(96, 15);
        this._domainLabel.TabIndex = 2;
        this._domainLabel.Text = ResourceStrings2.bn(358487968);
        // 
        // _smtpPortLabel
        // 
        this._smtpPortLabel.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
        this._smtpPortLabel.AutoSize = true;
        this._smtpPortLabel.Location = new System.Drawing.Point(395, 12);
        this._smtpPortLabel.Name = "_adminEmailLabel";
        this._smtpPortLabel.Size = new System.Drawing.Size(77, 15);
        this._smtpPortLabel.TabIndex = 3;
        this._smtpPortLabel.Text = ResourceStrings2.bn(358487943);
        // 
        // lblInactDays
        // 
        this.lblInactDays.AutoSize = true;
        this.lblInactDays.Location = new System.Drawing.Point(297, 187);
        this.lblInactDays.Name = "label5";
        this.lblInactDays.Size = new System.Drawing.Size(96, 15);
        this.lblInactDays.TabIndex = 8;
        this.lblInactDays.Text = "days or earlier...";
        // 
        // _disableChk
        // 
        this._disableChk.AutoSize = true;
        this._disableChk.Location = new System.Drawing.Point(9, 74);
        this._disableChk.Name = "_disableChk";
        this._disableChk.Size = new System.Drawing.Size(142, 19);
        this._disableChk.TabIndex = 20;
        this._disableChk.Text = "Disable inact. accts";
        this._disableChk.UseVisualStyleBackColor = true;
        this._disableChk.CheckedChanged += new System.EventHandler(this.OnEnablingDisableCheckBox);
        // 
        // _testTaskBtn
        // 
        this._testTaskBtn.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
        this._testTaskBtn.Location = new System.Drawing.Point(528, 426);
        this._testTaskBtn.Name = "_testServer";
        this._testTaskBtn.Size = new System.Drawing.Size(87, 27);
        this._testTaskBtn.TabIndex = 21;
        this._testTaskBtn.Text = "Test...";
        this._testTaskBtn.UseVisualStyleBackColor = true;
        this._testTaskBtn.Click += new System.EventHandler(this.OnRunTestClick);
        // 
        // _template
        // 
        this._template.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
        this._template.Location = new System.Drawing.Point(479, 214);
        this._template.Name = "_template";
        this._template.Size = new System.Drawing.Size(102, 23);
        this._template.TabIndex = 11;
        this._template.Text = "Set report cols...";
        this._template.UseVisualStyleBackColor = true;
        this._template.Click += new System.EventHandler(this.OnTemplateClick);
        // 
        // label7
        // 
        this.label7.AutoSize = true;
        this.label7.Location = new System.Drawing.Point(6, 218);
        this.label7.Name = "label7";
        this.label7.Size = new System.Drawing.Size(171, 15);
        this.label7.TabIndex = 10;
        this.label7.Text = "Report column configuration is:";
        // 
        // _compChbx
        // 
        this._compChbx.AutoSize = true;
        this._compChbx.Location = new System.Drawing.Point(9, 106);
        this._compChbx.Name = ResourceStrings2.bn(358484144);
        this._compChbx.Size = new System.Drawing.Size(172, 19);
        this._compChbx.TabIndex = 30;
        this._compChbx.Text = ResourceStrings2.bn(358484106);
        this._compChbx.UseVisualStyleBackColor = true;
        this._compChbx.CheckedChanged += (object obj, EventArgs evt) =>
        {
            if (!Globals.MbFullVersion && this._compChbx.Checked)
            {
                this._compChbx.Checked = false;
                MessageBox.Show(ResourceStrings.LocalizedString065(), ResourceStrings.LocalizedString071(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.LockFeatures();
            }
        };
        // 
        // _passwordChk
        // 
        this._passwordChk.AutoSize = true;
        this._passwordChk.Location = new System.Drawing.Point(9, 43);
        this._passwordChk.Name = "_passwordChk";
        this._passwordChk.Size = new System.Drawing.Size(167, 19);
        this._passwordChk.TabIndex = 10;
        this._passwordChk.Text = "Force password chg";
        this._passwordChk.UseVisualStyleBackColor = true;
        this._passwordChk.CheckedChanged += new System.EventHandler(this.OnEnablingPasswordChangeCheckBox);
        // 
        // _notifChk
        // 
        this._notifChk.AutoSize = true;
        this._notifChk.Location = new System.Drawing.Point(9, 12);
        this._notifChk.Name = "_notifChk";
        this._notifChk.Size = new System.Drawing.Size(136, 19);
        this._notifChk.TabIndex = 1;
        this._notifChk.Text = "Send notif mail to";
        this._notifChk.UseVisualStyleBackColor = true;
        this._notifChk.CheckedChanged += new System.EventHandler(this.OnEnablingSendMailCheckBox);
        // 
        // _deleteChk
        // 
        this._deleteChk.AutoSize = true;
        this._deleteChk.Location = new System.Drawing.Point(9, 167);
        this._deleteChk.Name = ResourceStrings2.bn(358484235);
        this._deleteChk.Size = new System.Drawing.Size(137, 19);
        this._deleteChk.TabIndex = 50;
        this._deleteChk.Text = ResourceStrings2.bn(358484252);
        this._deleteChk.UseVisualStyleBackColor = true;
        this._deleteChk.CheckedChanged += new System.EventHandler(this.OnDeletingCheckBoxCheck);
        // 
        // lbl_sendDisplay
        // 
        this.lbl_sendDisplay.AutoSize = true;
        this.lbl_sendDisplay.Location = new System.Drawing.Point(297, 13);
        this.lbl_sendDisplay.Name = "lbl_sendDisplay";
        this.lbl_sendDisplay.Size = new System.Drawing.Size(96, 15);
        this.lbl_sendDisplay.TabIndex = 3;
        this.lbl_sendDisplay.Text = "days or earlier...";
        // 
        // label8
        // 
        this.label8.AutoSize = true;
        this.label8.Location = new System.Drawing.Point(297, 44);
        this.label8.Name = "label8";
        this.label8.Size = new System.Drawing.Size(96, 15);
        this.label8.TabIndex = 12;
        this.label8.Text = "days or earlier...";
        // 
        // lbl_DisableDisp
        // 
        this.lbl_DisableDisp.AutoSize = true;
        this.lbl_DisableDisp.Location = new System.Drawing.Point(297, 75);
        this.lbl_DisableDisp.Name = "lbl_DisableDisp";
        this.lbl_DisableDisp.Size = new System.Drawing.Size(96, 15);
        this.lbl_DisableDisp.TabIndex = 22;
        this.lbl_DisableDisp.Text = "days or earlier...";
        // 
        // lbl_deleteDisp
        // 
        this.lbl_deleteDisp.AutoSize = true;
        this.lbl_deleteDisp.Location = new System.Drawing.Point(297, 168);
        this.lbl_deleteDisp.Name = "lbl_deleteDisp";
        this.lbl_deleteDisp.Size = new System.Drawing.Size(96, 15);
        this.lbl_deleteDisp.TabIndex = 52;
        this.lbl_deleteDisp.Text = "days or earlier...";
        // 
        // label4
        // 
        this.label4.AutoSize = true;
        this.label4.Location = new System.Drawing.Point(8, 74);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(169, 15);
        this.label4.TabIndex = 4;
        this.label4.Text = "Notify about inactive accounts:";
        // 
        // _moveOUChk
        // 
        this._moveOUChk.AutoSize = true;
        this._moveOUChk.Location = new System.Drawing.Point(9, 105);
        this._moveOUChk.Name = "_moveOUChk";
        this._moveOUChk.Size = new System.Drawing.Size(169, 19);
        this._moveOUChk.TabIndex = 30;
        this._moveOUChk.Text = "Move disabled to";
        this._moveOUChk.UseVisualStyleBackColor = true;
        this._moveOUChk.CheckedChanged += new System.EventHandler(this.OnMoveOUCheckBox);
        // 
        // _moveOUBtn
        // 
        this._moveOUBtn.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
        this._moveOUBtn.Location = new System.Drawing.Point(547, 131);
        this._moveOUBtn.Name = "_moveOUBtn";
        this._moveOUBtn.Size = new System.Drawing.Size(35, 27);
        this._moveOUBtn.TabIndex = 42;
        this._moveOUBtn.Text = "...";
        this._moveOUBtn.UseVisualStyleBackColor = true;
        this._moveOUBtn.Click += new System.EventHandler(this.button_moveOUBtn_Click);
        // 
        // lbl_movOUDisp
        // 
        this.lbl_movOUDisp.AutoSize = true;
        this.lbl_movOUDisp.Location = new System.Drawing.Point(297, 106);
        this.lbl_movOUDisp.Name = "label6";
        this.lbl_movOUDisp.Size = new System.Drawing.Size(96, 15);
        this.lbl_movOUDisp.TabIndex = 32;
        this.lbl_movOUDisp.Text = "days or earlier...";
        // 
        // lbl_MoveOU
        // 
        this.lbl_MoveOU.AutoSize = true;
        this.lbl_MoveOU.Location = new System.Drawing.Point(25, 137);
        this.lbl_MoveOU.Name = "lbl_MoveOU";
        this.lbl_MoveOU.Size = new System.Drawing.Size(60, 15);
        this.lbl_MoveOU.TabIndex = 40;
        this.lbl_MoveOU.Text = "Container:";
        // 
        // _filterOUChk
        // 
        this._filterOUChk.AutoSize = true;
        this._filterOUChk.Location = new System.Drawing.Point(9, 44);
        this._filterOUChk.Name = "_checkBox_MoveInCsvFile";
        this._filterOUChk.Size = new System.Drawing.Size(173, 19);
        this._filterOUChk.TabIndex = 10;
        this._filterOUChk.Text = "Filter by Account OU";
        this._filterOUChk.UseVisualStyleBackColor = true;
        this._filterOUChk.CheckedChanged += (object obj, EventArgs evt) =>
        {
            if (!Globals.MbFullVersion)
            {
                if (this._filterOUChk.Checked)
                {
                    this._filterOUChk.Checked = false;
                    MessageBox.Show(ResourceStrings.LocalizedString065(), ResourceStrings.LocalizedString071(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.LockFeatures();
                }
            }
            else
            {
                this._selectOUBtn.Enabled = this._filterOUChk.Checked;
            }
        };
        // 
        // _selectOUBtn
        // 
        this._selectOUBtn.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
        this._selectOUBtn.Location = new System.Drawing.Point(478, 41);
        this._selectOUBtn.Name = ResourceStrings2.bn(358484694);
        this._selectOUBtn.Size = new System.Drawing.Size(102, 23);
        this._selectOUBtn.TabIndex = 11;
        this._selectOUBtn.Text = ResourceStrings2.bn(358484642);
        this._selectOUBtn.UseVisualStyleBackColor = true;
        this._selectOUBtn.Click += new System.EventHandler(this.button_selectOU_Click);
        // 
        // _ouTxtBox
        // 
        this._ouTxtBox.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
        this._ouTxtBox.Location = new System.Drawing.Point(91, 134);
        this._ouTxtBox.Name = "_ouTxtBox";
        this._ouTxtBox.ReadOnly = true;
        this._ouTxtBox.Size = new System.Drawing.Size(450, 23);
        this._ouTxtBox.TabIndex = 41;
        // 
        // _testServer
        // 
        this._testServer.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
        this._testServer.Location = new System.Drawing.Point(478, 39);
        this._testServer.Name = ResourceStrings2.bn(358484669);
        this._testServer.Size = new System.Drawing.Size(102, 23);
        this._testServer.TabIndex = 12;
        this._testServer.Text = ResourceStrings2.bn(358484621);
        this._testServer.UseVisualStyleBackColor = true;
        this._testServer.Click += new System.EventHandler(this.button_test_Click);
        // 
        // _csvInChbx
        // 
        this._csvInChbx.AutoSize = true;
        this._csvInChbx.Location = new System.Drawing.Point(9, 75);
        this._csvInChbx.Name = "_csvInChbx";
        this._csvInChbx.Size = new System.Drawing.Size(142, 19);
        this._csvInChbx.TabIndex = 20;
        this._csvInChbx.Text = "Scan user accounts";
        this._csvInChbx.UseVisualStyleBackColor = true;
        // 
        // _localAccISpecified
        // 
        this._localAccISpecified.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
        this._localAccISpecified.AutoSize = true;
        this._localAccISpecified.Location = new System.Drawing.Point(8, 432);
        this._localAccISpecified.Name = "_localAccISpecified";
        this._localAccISpecified.Size = new System.Drawing.Size(180, 15);
        this._localAccISpecified.TabIndex = 20;
        this._localAccISpecified.Text = "Scheduled Task Account is local";
        // 
        // _tabControl
        // 
        this._tabControl.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                    | AnchorStyles.Right)));
        this._tabControl.Controls.Add(this._TaskTab);
        this._tabControl.Controls.Add(this._ActionsTab);
        this._tabControl.Controls.Add(this._FilteringTab);
        this._tabControl.Controls.Add(this._advanced);
        this._tabControl.Location = new System.Drawing.Point(12, 105);
        this._tabControl.Name = "_tabControl";
        this._tabControl.SelectedIndex = 0;
        this._tabControl.Size = new System.Drawing.Size(602, 305);
        this._tabControl.TabIndex = 10;
        // 
        // _TaskTab
        // 
        this._TaskTab.BackColor = System.Drawing.SystemColors.Control;
        this._TaskTab.BackgroundImageLayout = ImageLayout.None;
        this._TaskTab.Controls.Add(this._taskName);
        this._TaskTab.Controls.Add(this._taskNameLabel);
        this._TaskTab.Controls.Add(this._csvFormatChk);
        this._TaskTab.Controls.Add(this._accountInfoSep);
        this._TaskTab.Controls.Add(this._accPasswd);
        this._TaskTab.Controls.Add(this._accountNoteLabel);
        this._TaskTab.Controls.Add(this.lblInactDays);
        this._TaskTab.Controls.Add(this._template);
        this._TaskTab.Controls.Add(this._nDaysCtrl);
        this._TaskTab.Controls.Add(this.label7);
        this._TaskTab.Controls.Add(this._inactFor);
        this._TaskTab.Controls.Add(this._accName);
        this._TaskTab.Controls.Add(this._accPassLabel);
        this._TaskTab.Controls.Add(this._accNameLabel);
        this._TaskTab.Controls.Add(this._accountInfoLabel);
        this._TaskTab.Location = new System.Drawing.Point(4, 24);
        this._TaskTab.Name = ResourceStrings2.bn(358484766);
        this._TaskTab.Size = new System.Drawing.Size(594, 277);
        this._TaskTab.TabIndex = 0;
        this._TaskTab.Text = ResourceStrings2.bn(358484979);
        // 
        // _taskName
        // 
        this._taskName.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                    | AnchorStyles.Right)));
        this._taskName.Location = new System.Drawing.Point(141, 9);
        this._taskName.Name = ResourceStrings2.bn(358484989);
        this._taskName.Size = new System.Drawing.Size(440, 23);
        this._taskName.TabIndex = 0;
        // 
        // _taskNameLabel
        // 
        this._taskNameLabel.AutoSize = true;
        this._taskNameLabel.Location = new System.Drawing.Point(6, 12);
        this._taskNameLabel.Name = ResourceStrings2.bn(358484940);
        this._taskNameLabel.Size = new System.Drawing.Size(129, 15);
        this._taskNameLabel.TabIndex = 0;
        this._taskNameLabel.Text = ResourceStrings2.bn(358484959);
        // 
        // _csvFormatChk
        // 
        this._csvFormatChk.AutoSize = true;
        this._csvFormatChk.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this._csvFormatChk.Location = new System.Drawing.Point(9, 249);
        this._csvFormatChk.Name = ResourceStrings2.bn(358484923);
        this._csvFormatChk.Size = new System.Drawing.Size(162, 19);
        this._csvFormatChk.TabIndex = 48;
        this._csvFormatChk.Text = ResourceStrings2.bn(358484871);
        this._csvFormatChk.UseVisualStyleBackColor = true;
        // 
        // _accountInfoSep
        // 
        this._accountInfoSep.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                    | AnchorStyles.Right)));
        this._accountInfoSep.Location = new System.Drawing.Point(6, 167);
        this._accountInfoSep.Name = ResourceStrings2.bn(358485093);
        this._accountInfoSep.Size = new System.Drawing.Size(578, 2);
        this._accountInfoSep.TabIndex = 7;
        this._accountInfoSep.TabStop = false;
        // 
        // _accPasswd
        // 
        this._accPasswd.Location = new System.Drawing.Point(98, 102);
        this._accPasswd.Name = ResourceStrings2.bn(358485112);
        this._accPasswd.Size = new System.Drawing.Size(319, 23);
        this._accPasswd.TabIndex = 5;
        this._accPasswd.UseSystemPasswordChar = true;
        // 
        // _accountNoteLabel
        // 
        this._accountNoteLabel.AutoSize = true;
        this._accountNoteLabel.Location = new System.Drawing.Point(6, 136);
        this._accountNoteLabel.Name = ResourceStrings2.bn(358485074);
        this._accountNoteLabel.Size = new System.Drawing.Size(578, 15);
        this._accountNoteLabel.TabIndex = 6;
        this._accountNoteLabel.Text = ResourceStrings2.bn(358485025);
        // 
        // _nDaysCtrl
        // 
        this._nDaysCtrl.Location = new System.Drawing.Point(229, 184);
        this._nDaysCtrl.Name = ResourceStrings2.bn(358485206);
        this._nDaysCtrl.Size = new System.Drawing.Size(44, 23);
        this._nDaysCtrl.TabIndex = 7;
        this._nDaysCtrl.TextAlign = HorizontalAlignment.Right;
        // 
        // _accName
        // 
        this._accName.Location = new System.Drawing.Point(98, 71);
        this._accName.Name = ResourceStrings2.bn(358485161);
        this._accName.Size = new System.Drawing.Size(319, 23);
        this._accName.TabIndex = 3;
        // 
        // _accPassLabel
        // 
        this._accPassLabel.AutoSize = true;
        this._accPassLabel.Location = new System.Drawing.Point(6, 105);
        this._accPassLabel.Name = ResourceStrings2.bn(358485122);
        this._accPassLabel.Size = new System.Drawing.Size(60, 15);
        this._accPassLabel.TabIndex = 4;
        this._accPassLabel.Text = "Password:";
        // 
        // _accNameLabel
        // 
        this._accNameLabel.AutoSize = true;
        this._accNameLabel.Location = new System.Drawing.Point(6, 74);
        this._accNameLabel.Name = ResourceStrings2.bn(358485350);
        this._accNameLabel.Size = new System.Drawing.Size(66, 15);
        this._accNameLabel.TabIndex = 2;
        this._accNameLabel.Text = "User name:";
        // 
        // _accountInfoLabel
        // 
        this._accountInfoLabel.AutoSize = true;
        this._accountInfoLabel.Location = new System.Drawing.Point(6, 43);
        this._accountInfoLabel.Name = ResourceStrings2.bn(358485322);
        this._accountInfoLabel.Size = new System.Drawing.Size(269, 15);
        this._accountInfoLabel.TabIndex = 1;
        this._accountInfoLabel.Text = ResourceStrings2.bn(358485333);
        // 
        // _ActionsTab
        // 
        this._ActionsTab.BackColor = System.Drawing.SystemColors.Control;
        this._ActionsTab.BackgroundImageLayout = ImageLayout.None;
        this._ActionsTab.Controls.Add(this._onceNotifyChk);
        this._ActionsTab.Controls.Add(this._deleteTreeChk);
        this._ActionsTab.Controls.Add(this.lbl_sendDisplay);
        this._ActionsTab.Controls.Add(this._notifChk);
        this._ActionsTab.Controls.Add(this._disableChk);
        this._ActionsTab.Controls.Add(this._passwordChk);
        this._ActionsTab.Controls.Add(this._deleteChk);
        this._ActionsTab.Controls.Add(this._ouTxtBox);
        this._ActionsTab.Controls.Add(this.label8);
        this._ActionsTab.Controls.Add(this.lbl_DisableDisp);
        this._ActionsTab.Controls.Add(this.lbl_MoveOU);
        this._ActionsTab.Controls.Add(this.lbl_deleteDisp);
        this._ActionsTab.Controls.Add(this.lbl_movOUDisp);
        this._ActionsTab.Controls.Add(this._moveOUChk);
        this._ActionsTab.Controls.Add(this._moveOUBtn);
        this._ActionsTab.Controls.Add(this._numberSendNotif);
        this._ActionsTab.Controls.Add(this._numberdaysDelete);
        this._ActionsTab.Controls.Add(this._numberDaysChangePassw);
        this._ActionsTab.Controls.Add(this._numberDaysDisable);
        this._ActionsTab.Controls.Add(this._numberOU);
        this._ActionsTab.Location = new System.Drawing.Point(4, 24);
        this._ActionsTab.Name = "_tabActions";
        this._ActionsTab.Size = new System.Drawing.Size(594, 277);
        this._ActionsTab.TabIndex = 1;
        this._ActionsTab.Text = "Actions";
        // 
        // _onceNotifyChk
        // 
        this._onceNotifyChk.AutoSize = true;
        this._onceNotifyChk.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this._onceNotifyChk.Location = new System.Drawing.Point(9, 229);
        this._onceNotifyChk.Name = ResourceStrings2.bn(358485489);
        this._onceNotifyChk.Size = new System.Drawing.Size(169, 19);
        this._onceNotifyChk.TabIndex = 70;
        this._onceNotifyChk.Text = ResourceStrings2.bn(358485455);
        this._onceNotifyChk.UseVisualStyleBackColor = true;
        // 
        // _deleteTreeChk
        // 
        this._deleteTreeChk.AutoSize = true;
        this._deleteTreeChk.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this._deleteTreeChk.Location = new System.Drawing.Point(9, 198);
        this._deleteTreeChk.Name = ResourceStrings2.bn(358485423);
        this._deleteTreeChk.Size = new System.Drawing.Size(215, 19);
        this._deleteTreeChk.TabIndex = 60;
        this._deleteTreeChk.Text = ResourceStrings2.bn(358485439);
        this._deleteTreeChk.UseVisualStyleBackColor = true;
        // 
        // _numberSendNotif
        // 
        this._numberSendNotif.Location = new System.Drawing.Point(229, 10);
        this._numberSendNotif.Name = "_numberSendNotif";
        this._numberSendNotif.Size = new System.Drawing.Size(44, 23);
        this._numberSendNotif.TabIndex = 2;
        this._numberSendNotif.TextAlign = HorizontalAlignment.Right;
        // 
        // _numberdaysDelete
        // 
        this._numberdaysDelete.Location = new System.Drawing.Point(229, 165);
        this._numberdaysDelete.Name = "_numberdaysDelete";
        this._numberdaysDelete.Size = new System.Drawing.Size(44, 23);
        this._numberdaysDelete.TabIndex = 51;
        this._numberdaysDelete.TextAlign = HorizontalAlignment.Right;
        // 
        // _numberDaysChangePassw
        // 
        this._numberDaysChangePassw.Location = new System.Drawing.Point(229, 41);
        this._numberDaysChangePassw.Name = "_numberDaysChangePassw";
        this._numberDaysChangePassw.Size = new System.Drawing.Size(44, 23);
        this._numberDaysChangePassw.TabIndex = 11;
        this._numberDaysChangePassw.TextAlign = HorizontalAlignment.Right;
        // 
        // _numberDaysDisable
        // 
        this._numberDaysDisable.Location = new System.Drawing.Point(229, 72);
        this._numberDaysDisable.Name = "_numberDaysDisable";
        this._numberDaysDisable.Size = new System.Drawing.Size(44, 23);
        this._numberDaysDisable.TabIndex = 21;
        this._numberDaysDisable.TextAlign = HorizontalAlignment.Right;
        // 
        // _numberOU
        // 
        this._numberOU.Location = new System.Drawing.Point(229, 103);
        this._numberOU.Name = ResourceStrings2.bn(358485504);
        this._numberOU.Size = new System.Drawing.Size(44, 23);
        this._numberOU.TabIndex = 31;
        this._numberOU.TextAlign = HorizontalAlignment.Right;
        // 
        // _FilteringTab
        // 
        this._FilteringTab.BackColor = System.Drawing.SystemColors.Control;
        this._FilteringTab.BackgroundImageLayout = ImageLayout.None;
        this._FilteringTab.Controls.Add(this._compChbx);
        this._FilteringTab.Controls.Add(this._csvMailAttache);
        this._FilteringTab.Controls.Add(this._csvInChbx);
        this._FilteringTab.Controls.Add(this._onlyAccounts);
        this._FilteringTab.Controls.Add(this._filterOUChk);
        this._FilteringTab.Controls.Add(this._selectOUBtn);
        this._FilteringTab.Location = new System.Drawing.Point(4, 24);
        this._FilteringTab.Name = "_notificationsTab";
        this._FilteringTab.Size = new System.Drawing.Size(594, 277);
        this._FilteringTab.TabIndex = 3;
        this._FilteringTab.Text = "Filtering";
        // 
        // _advanced
        // 
        this._advanced.BackColor = System.Drawing.SystemColors.Control;
        this._advanced.BackgroundImageLayout = ImageLayout.None;
        this._advanced.Controls.Add(this._helpIcon1);
        this._advanced.Controls.Add(this._sslImplicitChk);
        this._advanced.Controls.Add(this._sslChk);
        this._advanced.Controls.Add(this.lblPassword);
        this._advanced.Controls.Add(this._smtpPassw);
        this._advanced.Controls.Add(this.lblUser);
        this._advanced.Controls.Add(this._smtpUser);
        this._advanced.Controls.Add(this._smtpAuth);
        this._advanced.Controls.Add(this._smtpLabel);
        this._advanced.Controls.Add(this._smtpServer);
        this._advanced.Controls.Add(this._smtpPortLabel);
        this._advanced.Controls.Add(this._fromAddrLabel);
        this._advanced.Controls.Add(this._testServer);
        this._advanced.Controls.Add(this.msk_fromAddr);
        this._advanced.Controls.Add(this._smtpPort);
        this._advanced.Location = new System.Drawing.Point(4, 24);
        this._advanced.Name = "_advanced";
        this._advanced.Size = new System.Drawing.Size(594, 277);
        this._advanced.TabIndex = 2;
        this._advanced.Text = "Mail";
        // 
        // _helpIcon1
        // 
        this._helpIcon1.Image = (System.Drawing.Image)resources.GetObject("_helpIcon.Image");
        this._helpIcon1.Location = new System.Drawing.Point(254, 199);
        this._helpIcon1.Name = "_helpIcon";
        this._helpIcon1.Size = new System.Drawing.Size(26, 24);
        this._helpIcon1.TabIndex = 30;
        this._helpIcon1.TabStop = false;
        this._helpIcon1.ToolTipText = resources.GetString("_helpImage.ToolTipText");
        // 
        // _sslImplicitChk
        // 
        this._sslImplicitChk.AutoSize = true;
        this._sslImplicitChk.Location = new System.Drawing.Point(28, 198);
        this._sslImplicitChk.Name = ResourceStrings2.bn(358485859);
        this._sslImplicitChk.Size = new System.Drawing.Size(226, 19);
        this._sslImplicitChk.TabIndex = 29;
        this._sslImplicitChk.Text = ResourceStrings2.bn(358485882);
        this._sslImplicitChk.UseVisualStyleBackColor = true;
        // 
        // _sslChk
        // 
        this._sslChk.AutoSize = true;
        this._sslChk.Location = new System.Drawing.Point(9, 167);
        this._sslChk.Name = ResourceStrings2.bn(358485793);
        this._sslChk.Size = new System.Drawing.Size(305, 19);
        this._sslChk.TabIndex = 28;
        this._sslChk.Text = ResourceStrings2.bn(358485808);
        this._sslChk.UseVisualStyleBackColor = true;
        this._sslChk.CheckedChanged += (object obj, EventArgs args) => this._sslImplicitChk.Enabled = this._sslChk.Checked;
        // 
        // lblPassword
        // 
        this.lblPassword.AutoSize = true;
        this.lblPassword.Location = new System.Drawing.Point(25, 136);
        this.lblPassword.Name = "_accountInfoLabel";
        this.lblPassword.Size = new System.Drawing.Size(60, 15);
        this.lblPassword.TabIndex = 26;
        this.lblPassword.Text = "Password:";
        // 
        // _smtpPassw
        // 
        this._smtpPassw.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                    | AnchorStyles.Right)));
        this._smtpPassw.Enabled = false;
        this._smtpPassw.Location = new System.Drawing.Point(101, 133);
        this._smtpPassw.Name = "_accDataLbl";
        this._smtpPassw.Size = new System.Drawing.Size(276, 23);
        this._smtpPassw.TabIndex = 27;
        this._smtpPassw.UseSystemPasswordChar = true;
        // 
        // lblUser
        // 
        this.lblUser.AutoSize = true;
        this.lblUser.Location = new System.Drawing.Point(25, 105);
        this.lblUser.Name = "_accUserLbl";
        this.lblUser.Size = new System.Drawing.Size(66, 15);
        this.lblUser.TabIndex = 24;
        this.lblUser.Text = "User name:";
        // 
        // _smtpUser
        // 
        this._smtpUser.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                    | AnchorStyles.Right)));
        this._smtpUser.Enabled = false;
        this._smtpUser.Location = new System.Drawing.Point(101, 102);
        this._smtpUser.Name = "_smtpUserName";
        this._smtpUser.Size = new System.Drawing.Size(276, 23);
        this._smtpUser.TabIndex = 25;
        // 
        // _smtpAuth
        // 
        this._smtpAuth.AutoSize = true;
        this._smtpAuth.Location = new System.Drawing.Point(9, 74);
        this._smtpAuth.Name = "_smtpAuth";
        this._smtpAuth.Size = new System.Drawing.Size(140, 19);
        this._smtpAuth.TabIndex = 23;
        this._smtpAuth.Text = "This server requires";
        this._smtpAuth.UseVisualStyleBackColor = true;
        this._smtpAuth.CheckedChanged += (object obj, EventArgs args) =>
        {
            this._smtpUser.Enabled = this._smtpPassw.Enabled = this.lblUser.Enabled = this.lblPassword.Enabled = this._smtpAuth.Checked;
        };
        // 
        // _smtpPort
        // 
        this._smtpPort.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
        this._smtpPort.Location = new System.Drawing.Point(478, 9);
        this._smtpPort.Name = "_tb_SMTPPort";
        this._smtpPort.Size = new System.Drawing.Size(102, 23);
        this._smtpPort.TabIndex = 4;
        this._smtpPort.TextAlign = HorizontalAlignment.Right;
        // 
        // _helpIcon2
        // 
        this._helpIcon2.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
        this._helpIcon2.Image = (System.Drawing.Image)resources.GetObject("_helpImage.Image");
        this._helpIcon2.Location = new System.Drawing.Point(599, 74);
        this._helpIcon2.Name = "_helpImage";
        this._helpIcon2.Size = new System.Drawing.Size(23, 22);
        this._helpIcon2.TabIndex = 32;
        this._helpIcon2.TabStop = false;
        this._helpIcon2.ToolTipText = "When you select this check box, a window prompts you for a Windows user name and " +
            "password for the computer being shared.  A local account on the computer being " +
            "shared can be used.";
        // 
        // InactiveTaskForm
        // 
        this.AcceptButton = this.OKButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(626, 507);
        this.Controls.Add(this._helpIcon2);
        this.Controls.Add(this._tabControl);
        this.Controls.Add(this._localAccISpecified);
        this.Controls.Add(this.label4);
        this.Controls.Add(this._testTaskBtn);
        this.Controls.Add(this._workDomain);
        this.Controls.Add(this._domainLabel);
        this.Controls.Add(this._autoChk);
        this.Controls.Add(this.OKButton);
        this.Controls.Add(this._cancelButton);
        this.Controls.Add(this._adminAddrs);
        this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.Name = ResourceStrings2.bn(358481941);
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.SizeGripStyle = SizeGripStyle.Hide;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Scheduled Task Configuration";
        this._tabControl.ResumeLayout(false);
        this._TaskTab.ResumeLayout(false);
        this._TaskTab.PerformLayout();
        this._ActionsTab.ResumeLayout(false);
        this._ActionsTab.PerformLayout();
        this._FilteringTab.ResumeLayout(false);
        this._FilteringTab.PerformLayout();
        this._advanced.ResumeLayout(false);
        this._advanced.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion
}

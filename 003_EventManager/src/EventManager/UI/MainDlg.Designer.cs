namespace EventManager.UI
{
	partial class MainDlg
	{
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.CheckBox chkEnable;
		private System.Windows.Forms.Label lbMailSend;
		private System.Windows.Forms.TextBox tbMailReceive;
		private System.Windows.Forms.TextBox tbSMTPServer;
		private System.Windows.Forms.MaskedTextBox tbMailSend;
		private System.Windows.Forms.Label lbSMTPServer;
		private System.Windows.Forms.Label lbSMTPPort;
		private System.Windows.Forms.TextBox tbSMTPPort;
		private System.Windows.Forms.Label lbMailReceive;
		private System.Windows.Forms.Button btnTestSmtp;
		private System.Windows.Forms.Button btnChangeUserAccount;
		private System.Windows.Forms.Button btnRemoveScope;
		private System.Windows.Forms.Button btnAddScope;
		private System.Windows.Forms.ListView scopeList;
		private System.Windows.Forms.ColumnHeader columnSource;
		private System.Windows.Forms.Label lbScopeInfo;
		private System.Windows.Forms.Button btnEditFiltersByAction;
		private System.Windows.Forms.Button btnAddRules;
		private System.Windows.Forms.Label lbSrcAccount;
		private System.Windows.Forms.ColumnHeader columnPlatform;
		private System.Windows.Forms.Label lbService;
		private System.Windows.Forms.Label lbTitle;
		private System.Windows.Forms.TextBox tbTitle;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabGeneralSettings;
		private System.Windows.Forms.TabPage tabEmail;
		private System.Windows.Forms.TextBox tbPassword;
		private PrivaLio.Controls.HLine hLine1;
		private System.Windows.Forms.Label lbAccountInfo;
		private System.Windows.Forms.TextBox tbUN;
		private System.Windows.Forms.Label lbPassword;
		private System.Windows.Forms.Label lbUN;
		private System.Windows.Forms.Label lbAccountDescription;
		private PrivaLio.Controls.HelpIcon hlp_UseTLSImplicit;
		private System.Windows.Forms.CheckBox chkUseTLSImplicit;
		private System.Windows.Forms.CheckBox chkUseTLS;
		private System.Windows.Forms.Label lbSMTPPassword;
		private System.Windows.Forms.TextBox tbSMTPPassword;
		private System.Windows.Forms.Label lbSMTPUserName;
		private System.Windows.Forms.TextBox tbSMTPUserName;
		private System.Windows.Forms.CheckBox chkUseAuth;
		private System.Windows.Forms.TabPage tabAdditional;
		private System.Windows.Forms.Label lbTime;
		private System.Windows.Forms.DateTimePicker dtpTime;
		private System.Windows.Forms.CheckBox chkCheckAgents;
		private PrivaLio.Controls.HelpIcon hlp_CheckAgents;
		private System.Windows.Forms.TabPage tabDatabase;
		private System.Windows.Forms.CheckBox chkWriteDesc;
		private System.Windows.Forms.CheckBox chkEnableWrintToDB;
		private System.Windows.Forms.Label lbSQLAuthenticationCaption;
		private PrivaLio.Controls.HLine hLine2;
		private System.Windows.Forms.Label lbSQLServerCaption;
		private System.Windows.Forms.Label lbSQLSettings;
		private System.Windows.Forms.Label lbSQLDatabaseCaption;
		private System.Windows.Forms.Label lbSQLUserNameCaption;
		private System.Windows.Forms.Label lbPageRetention;
		private System.Windows.Forms.Label lbRetentionDays;
		private System.Windows.Forms.TextBox tbPageRetention;
		private System.Windows.Forms.Label lbSQLUserName;
		private System.Windows.Forms.Label lbSQLAuthentication;
		private System.Windows.Forms.Label lbSQLDatabase;
		private System.Windows.Forms.Label lbSQLServer;
		private PrivaLio.Controls.HelpIcon hlp_MailReceive;
		private PrivaLio.Controls.HelpIcon hlp_PageRetention;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainDlg));
			this.btnOK = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.chkEnable = new System.Windows.Forms.CheckBox();
			this.lbMailSend = new System.Windows.Forms.Label();
			this.tbMailReceive = new System.Windows.Forms.TextBox();
			this.tbSMTPServer = new System.Windows.Forms.TextBox();
			this.tbMailSend = new System.Windows.Forms.MaskedTextBox();
			this.lbSMTPServer = new System.Windows.Forms.Label();
			this.lbSMTPPort = new System.Windows.Forms.Label();
			this.lbMailReceive = new System.Windows.Forms.Label();
			this.btnTestSmtp = new System.Windows.Forms.Button();
			this.tbSMTPPort = new System.Windows.Forms.TextBox();
			this.btnChangeUserAccount = new System.Windows.Forms.Button();
			this.btnRemoveScope = new System.Windows.Forms.Button();
			this.btnAddScope = new System.Windows.Forms.Button();
			this.scopeList = new System.Windows.Forms.ListView();
			this.columnSource = new System.Windows.Forms.ColumnHeader();
			this.columnPlatform = new System.Windows.Forms.ColumnHeader();
			this.lbScopeInfo = new System.Windows.Forms.Label();
			this.btnEditFiltersByAction = new System.Windows.Forms.Button();
			this.btnAddRules = new System.Windows.Forms.Button();
			this.lbSrcAccount = new System.Windows.Forms.Label();
			this.lbService = new System.Windows.Forms.Label();
			this.lbTitle = new System.Windows.Forms.Label();
			this.tbTitle = new System.Windows.Forms.TextBox();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabGeneralSettings = new System.Windows.Forms.TabPage();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.hLine1 = new PrivaLio.Controls.HLine();
			this.lbAccountInfo = new System.Windows.Forms.Label();
			this.tbUN = new System.Windows.Forms.TextBox();
			this.lbPassword = new System.Windows.Forms.Label();
			this.lbUN = new System.Windows.Forms.Label();
			this.lbAccountDescription = new System.Windows.Forms.Label();
			this.tabEmail = new System.Windows.Forms.TabPage();
			this.hlp_UseTLSImplicit = new PrivaLio.Controls.HelpIcon();
			this.chkUseTLSImplicit = new System.Windows.Forms.CheckBox();
			this.chkUseTLS = new System.Windows.Forms.CheckBox();
			this.lbSMTPPassword = new System.Windows.Forms.Label();
			this.tbSMTPPassword = new System.Windows.Forms.TextBox();
			this.lbSMTPUserName = new System.Windows.Forms.Label();
			this.tbSMTPUserName = new System.Windows.Forms.TextBox();
			this.chkUseAuth = new System.Windows.Forms.CheckBox();
			this.tabDatabase = new System.Windows.Forms.TabPage();
			this.lbSQLUserName = new System.Windows.Forms.Label();
			this.lbSQLAuthentication = new System.Windows.Forms.Label();
			this.lbSQLDatabase = new System.Windows.Forms.Label();
			this.lbSQLServer = new System.Windows.Forms.Label();
			this.lbRetentionDays = new System.Windows.Forms.Label();
			this.tbPageRetention = new System.Windows.Forms.TextBox();
			this.lbPageRetention = new System.Windows.Forms.Label();
			this.lbSQLUserNameCaption = new System.Windows.Forms.Label();
			this.lbSQLDatabaseCaption = new System.Windows.Forms.Label();
			this.lbSQLAuthenticationCaption = new System.Windows.Forms.Label();
			this.hLine2 = new PrivaLio.Controls.HLine();
			this.lbSQLServerCaption = new System.Windows.Forms.Label();
			this.lbSQLSettings = new System.Windows.Forms.Label();
			this.chkEnableWrintToDB = new System.Windows.Forms.CheckBox();
			this.chkWriteDesc = new System.Windows.Forms.CheckBox();
			this.tabAdditional = new System.Windows.Forms.TabPage();
			this.lbTime = new System.Windows.Forms.Label();
			this.dtpTime = new System.Windows.Forms.DateTimePicker();
			this.chkCheckAgents = new System.Windows.Forms.CheckBox();
			this.hlp_CheckAgents = new PrivaLio.Controls.HelpIcon();
			this.hlp_MailReceive = new PrivaLio.Controls.HelpIcon();
			this.hlp_PageRetention = new PrivaLio.Controls.HelpIcon();
			this.tabControl.SuspendLayout();
			this.tabGeneralSettings.SuspendLayout();
			this.tabEmail.SuspendLayout();
			this.tabDatabase.SuspendLayout();
			this.tabAdditional.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(463, 586);
			this.btnOK.Name = EncodedStringTable.GetString(-1020389604);
			this.btnOK.Size = new System.Drawing.Size(87, 27);
			this.btnOK.TabIndex = 30;
			this.btnOK.Text = EncodedStringTable.GetString(-1020387860);
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.Location = new System.Drawing.Point(556, 586);
			this.btnClose.Name = EncodedStringTable.GetString(-1020389246);
			this.btnClose.Size = new System.Drawing.Size(87, 27);
			this.btnClose.TabIndex = 31;
			this.btnClose.Text = EncodedStringTable.GetString(-1020374962);
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// chkEnable
			// 
			this.chkEnable.AutoSize = true;
			this.chkEnable.Location = new System.Drawing.Point(12, 10);
			this.chkEnable.Name = EncodedStringTable.GetString(-1020387887);
			this.chkEnable.Size = new System.Drawing.Size(171, 19);
			this.chkEnable.TabIndex = 1;
			this.chkEnable.Text = EncodedStringTable.GetString(-1020387903);
			this.chkEnable.UseVisualStyleBackColor = true;
			this.chkEnable.CheckedChanged += new System.EventHandler(this.chkEnable_CheckedChanged);
			// 
			// lbMailSend
			// 
			this.lbMailSend.AutoSize = true;
			this.lbMailSend.Location = new System.Drawing.Point(6, 43);
			this.lbMailSend.Name = EncodedStringTable.GetString(-1020387934);
			this.lbMailSend.Size = new System.Drawing.Size(89, 15);
			this.lbMailSend.TabIndex = 10;
			this.lbMailSend.Text = EncodedStringTable.GetString(-1020387937);
			// 
			// tbMailReceive
			// 
			this.tbMailReceive.Location = new System.Drawing.Point(166, 71);
			this.tbMailReceive.Margin = new System.Windows.Forms.Padding(1, 9, 3, 3);
			this.tbMailReceive.Name = EncodedStringTable.GetString(-1020387723);
			this.tbMailReceive.Size = new System.Drawing.Size(455, 23);
			this.tbMailReceive.TabIndex = 6;
			// 
			// tbSMTPServer
			// 
			this.tbSMTPServer.Location = new System.Drawing.Point(98, 9);
			this.tbSMTPServer.Name = EncodedStringTable.GetString(-1020387737);
			this.tbSMTPServer.Size = new System.Drawing.Size(294, 23);
			this.tbSMTPServer.TabIndex = 2;
			// 
			// tbMailSend
			// 
			this.tbMailSend.Location = new System.Drawing.Point(98, 40);
			this.tbMailSend.Name = EncodedStringTable.GetString(-1020387734);
			this.tbMailSend.Size = new System.Drawing.Size(294, 23);
			this.tbMailSend.TabIndex = 11;
			// 
			// lbSMTPServer
			// 
			this.lbSMTPServer.AutoSize = true;
			this.lbSMTPServer.Location = new System.Drawing.Point(6, 12);
			this.lbSMTPServer.Name = EncodedStringTable.GetString(-1020387771);
			this.lbSMTPServer.Size = new System.Drawing.Size(76, 15);
			this.lbSMTPServer.TabIndex = 1;
			this.lbSMTPServer.Text = EncodedStringTable.GetString(-1020387786);
			// 
			// lbSMTPPort
			// 
			this.lbSMTPPort.AutoSize = true;
			this.lbSMTPPort.Location = new System.Drawing.Point(427, 12);
			this.lbSMTPPort.Name = EncodedStringTable.GetString(-1020387805);
			this.lbSMTPPort.Size = new System.Drawing.Size(77, 15);
			this.lbSMTPPort.TabIndex = 3;
			this.lbSMTPPort.Text = EncodedStringTable.GetString(-1020387822);
			// 
			// lbMailReceive
			// 
			this.lbMailReceive.AutoSize = true;
			this.lbMailReceive.Location = new System.Drawing.Point(8, 74);
			this.lbMailReceive.Name = EncodedStringTable.GetString(-1020387825);
			this.lbMailReceive.Size = new System.Drawing.Size(127, 15);
			this.lbMailReceive.TabIndex = 5;
			this.lbMailReceive.Text = EncodedStringTable.GetString(-1020387609);
			// 
			// btnTestSmtp
			// 
			this.btnTestSmtp.Location = new System.Drawing.Point(510, 39);
			this.btnTestSmtp.Name = EncodedStringTable.GetString(-1020387644);
			this.btnTestSmtp.Size = new System.Drawing.Size(102, 23);
			this.btnTestSmtp.TabIndex = 12;
			this.btnTestSmtp.Text = EncodedStringTable.GetString(-1020387660);
			this.btnTestSmtp.UseVisualStyleBackColor = true;
			this.btnTestSmtp.Click += new System.EventHandler(this.btnTestSmtp_Click);
			// 
			// tbSMTPPort
			// 
			this.tbSMTPPort.Location = new System.Drawing.Point(510, 9);
			this.tbSMTPPort.MaxLength = 7;
			this.tbSMTPPort.Name = EncodedStringTable.GetString(-1020387653);
			this.tbSMTPPort.Size = new System.Drawing.Size(102, 23);
			this.tbSMTPPort.TabIndex = 4;
			this.tbSMTPPort.TextChanged += new System.EventHandler(this.tbSMTPPort_TextChanged);
			this.tbSMTPPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumbericOnly);
			// 
			// btnChangeUserAccount
			// 
			this.btnChangeUserAccount.Location = new System.Drawing.Point(541, 194);
			this.btnChangeUserAccount.Name = EncodedStringTable.GetString(-1020387669);
			this.btnChangeUserAccount.Size = new System.Drawing.Size(102, 23);
			this.btnChangeUserAccount.TabIndex = 17;
			this.btnChangeUserAccount.Text = EncodedStringTable.GetString(-1020387699);
			this.btnChangeUserAccount.UseVisualStyleBackColor = true;
			this.btnChangeUserAccount.Click += new System.EventHandler(this.btnChangeUserAccount_Click);
			// 
			// btnRemoveScope
			// 
			this.btnRemoveScope.Location = new System.Drawing.Point(541, 152);
			this.btnRemoveScope.Name = EncodedStringTable.GetString(-1020387459);
			this.btnRemoveScope.Size = new System.Drawing.Size(102, 23);
			this.btnRemoveScope.TabIndex = 16;
			this.btnRemoveScope.Text = EncodedStringTable.GetString(-1020375556);
			this.btnRemoveScope.UseVisualStyleBackColor = true;
			this.btnRemoveScope.Click += new System.EventHandler(this.btnRemoveScope_Click);
			// 
			// btnAddScope
			// 
			this.btnAddScope.Location = new System.Drawing.Point(541, 123);
			this.btnAddScope.Name = EncodedStringTable.GetString(-1020387497);
			this.btnAddScope.Size = new System.Drawing.Size(102, 23);
			this.btnAddScope.TabIndex = 15;
			this.btnAddScope.Text = EncodedStringTable.GetString(-1020375597);
			this.btnAddScope.UseVisualStyleBackColor = true;
			this.btnAddScope.Click += new System.EventHandler(this.btnAddScope_Click);
			// 
			// scopeList
			// 
			this.scopeList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnSource,
			this.columnPlatform});
			this.scopeList.FullRowSelect = true;
			this.scopeList.GridLines = true;
			this.scopeList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.scopeList.HideSelection = false;
			this.scopeList.Location = new System.Drawing.Point(12, 123);
			this.scopeList.MultiSelect = false;
			this.scopeList.Name = EncodedStringTable.GetString(-1020387508);
			this.scopeList.ShowGroups = false;
			this.scopeList.Size = new System.Drawing.Size(520, 145);
			this.scopeList.TabIndex = 11;
			this.scopeList.UseCompatibleStateImageBehavior = false;
			this.scopeList.View = System.Windows.Forms.View.Details;
			this.scopeList.SelectedIndexChanged += new System.EventHandler(this.scopeList_SelectedIndexChanged);
			// 
			// columnSource
			// 
			this.columnSource.Text = EncodedStringTable.GetString(-1020375716);
			this.columnSource.Width = 236;
			// 
			// columnPlatform
			// 
			this.columnPlatform.Text = EncodedStringTable.GetString(-1020387527);
			this.columnPlatform.Width = 262;
			// 
			// lbScopeInfo
			// 
			this.lbScopeInfo.AutoSize = true;
			this.lbScopeInfo.Location = new System.Drawing.Point(8, 105);
			this.lbScopeInfo.Name = EncodedStringTable.GetString(-1020387550);
			this.lbScopeInfo.Size = new System.Drawing.Size(126, 15);
			this.lbScopeInfo.TabIndex = 10;
			this.lbScopeInfo.Text = EncodedStringTable.GetString(-1020387556);
			// 
			// btnEditFiltersByAction
			// 
			this.btnEditFiltersByAction.Location = new System.Drawing.Point(506, 157);
			this.btnEditFiltersByAction.Name = EncodedStringTable.GetString(-1020387343);
			this.btnEditFiltersByAction.Size = new System.Drawing.Size(102, 23);
			this.btnEditFiltersByAction.TabIndex = 11;
			this.btnEditFiltersByAction.Text = EncodedStringTable.GetString(-1020387352);
			this.btnEditFiltersByAction.UseVisualStyleBackColor = true;
			this.btnEditFiltersByAction.Click += new System.EventHandler(this.btnEditFiltersByAction_Click);
			// 
			// btnAddRules
			// 
			this.btnAddRules.Location = new System.Drawing.Point(506, 188);
			this.btnAddRules.Name = EncodedStringTable.GetString(-1020387379);
			this.btnAddRules.Size = new System.Drawing.Size(102, 23);
			this.btnAddRules.TabIndex = 13;
			this.btnAddRules.Text = EncodedStringTable.GetString(-1020387352);
			this.btnAddRules.UseVisualStyleBackColor = true;
			this.btnAddRules.Click += new System.EventHandler(this.btnAddRules_Click);
			// 
			// lbSrcAccount
			// 
			this.lbSrcAccount.AutoSize = true;
			this.lbSrcAccount.Location = new System.Drawing.Point(6, 192);
			this.lbSrcAccount.Name = EncodedStringTable.GetString(-1020387400);
			this.lbSrcAccount.Size = new System.Drawing.Size(40, 15);
			this.lbSrcAccount.TabIndex = 12;
			this.lbSrcAccount.Text = EncodedStringTable.GetString(-1020375610);
			// 
			// lbService
			// 
			this.lbService.AutoSize = true;
			this.lbService.Location = new System.Drawing.Point(6, 161);
			this.lbService.Name = EncodedStringTable.GetString(-1020387413);
			this.lbService.Size = new System.Drawing.Size(123, 15);
			this.lbService.TabIndex = 10;
			this.lbService.Text = EncodedStringTable.GetString(-1020387441);
			// 
			// lbTitle
			// 
			this.lbTitle.AutoSize = true;
			this.lbTitle.Location = new System.Drawing.Point(8, 43);
			this.lbTitle.Name = EncodedStringTable.GetString(-1020395412);
			this.lbTitle.Size = new System.Drawing.Size(96, 15);
			this.lbTitle.TabIndex = 2;
			this.lbTitle.Text = EncodedStringTable.GetString(-1020395455);
			// 
			// tbTitle
			// 
			this.tbTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tbTitle.Location = new System.Drawing.Point(166, 40);
			this.tbTitle.Name = EncodedStringTable.GetString(-1020395458);
			this.tbTitle.Size = new System.Drawing.Size(476, 23);
			this.tbTitle.TabIndex = 3;
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabGeneralSettings);
			this.tabControl.Controls.Add(this.tabEmail);
			this.tabControl.Controls.Add(this.tabDatabase);
			this.tabControl.Controls.Add(this.tabAdditional);
			this.tabControl.Location = new System.Drawing.Point(12, 284);
			this.tabControl.Name = EncodedStringTable.GetString(-1020395497);
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(630, 283);
			this.tabControl.TabIndex = 20;
			// 
			// tabGeneralSettings
			// 
			this.tabGeneralSettings.BackColor = System.Drawing.SystemColors.Control;
			this.tabGeneralSettings.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.tabGeneralSettings.Controls.Add(this.tbPassword);
			this.tabGeneralSettings.Controls.Add(this.hLine1);
			this.tabGeneralSettings.Controls.Add(this.lbAccountInfo);
			this.tabGeneralSettings.Controls.Add(this.tbUN);
			this.tabGeneralSettings.Controls.Add(this.lbPassword);
			this.tabGeneralSettings.Controls.Add(this.lbUN);
			this.tabGeneralSettings.Controls.Add(this.lbAccountDescription);
			this.tabGeneralSettings.Controls.Add(this.btnAddRules);
			this.tabGeneralSettings.Controls.Add(this.btnEditFiltersByAction);
			this.tabGeneralSettings.Controls.Add(this.lbSrcAccount);
			this.tabGeneralSettings.Controls.Add(this.lbService);
			this.tabGeneralSettings.Location = new System.Drawing.Point(4, 24);
			this.tabGeneralSettings.Name = EncodedStringTable.GetString(-1020395518);
			this.tabGeneralSettings.Size = new System.Drawing.Size(622, 255);
			this.tabGeneralSettings.TabIndex = 0;
			this.tabGeneralSettings.Text = EncodedStringTable.GetString(-1020395271);
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(98, 71);
			this.tbPassword.Name = EncodedStringTable.GetString(-1020395281);
			this.tbPassword.Size = new System.Drawing.Size(319, 23);
			this.tbPassword.TabIndex = 5;
			this.tbPassword.UseSystemPasswordChar = true;
			// 
			// hLine1
			// 
			this.hLine1.Location = new System.Drawing.Point(6, 141);
			this.hLine1.Name = EncodedStringTable.GetString(-1020395323);
			this.hLine1.Size = new System.Drawing.Size(600, 2);
			this.hLine1.TabIndex = 154;
			this.hLine1.TabStop = false;
			// 
			// lbAccountInfo
			// 
			this.lbAccountInfo.AutoSize = true;
			this.lbAccountInfo.Location = new System.Drawing.Point(6, 105);
			this.lbAccountInfo.Name = EncodedStringTable.GetString(-1020395338);
			this.lbAccountInfo.Size = new System.Drawing.Size(589, 15);
			this.lbAccountInfo.TabIndex = 6;
			this.lbAccountInfo.Text = EncodedStringTable.GetString(-1020395357);
			// 
			// tbUN
			// 
			this.tbUN.Location = new System.Drawing.Point(98, 40);
			this.tbUN.Name = EncodedStringTable.GetString(-1020395201);
			this.tbUN.Size = new System.Drawing.Size(319, 23);
			this.tbUN.TabIndex = 3;
			// 
			// lbPassword
			// 
			this.lbPassword.AutoSize = true;
			this.lbPassword.Location = new System.Drawing.Point(6, 74);
			this.lbPassword.Name = EncodedStringTable.GetString(-1020395222);
			this.lbPassword.Size = new System.Drawing.Size(60, 15);
			this.lbPassword.TabIndex = 4;
			this.lbPassword.Text = EncodedStringTable.GetString(-1020395258);
			// 
			// lbUN
			// 
			this.lbUN.AutoSize = true;
			this.lbUN.Location = new System.Drawing.Point(6, 43);
			this.lbUN.Name = EncodedStringTable.GetString(-1020395018);
			this.lbUN.Size = new System.Drawing.Size(66, 15);
			this.lbUN.TabIndex = 2;
			this.lbUN.Text = EncodedStringTable.GetString(-1020395037);
			// 
			// lbAccountDescription
			// 
			this.lbAccountDescription.AutoSize = true;
			this.lbAccountDescription.Location = new System.Drawing.Point(6, 12);
			this.lbAccountDescription.Name = EncodedStringTable.GetString(-1020395054);
			this.lbAccountDescription.Size = new System.Drawing.Size(269, 15);
			this.lbAccountDescription.TabIndex = 1;
			this.lbAccountDescription.Text = EncodedStringTable.GetString(-1020395069);
			// 
			// tabEmail
			// 
			this.tabEmail.BackColor = System.Drawing.SystemColors.Control;
			this.tabEmail.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.tabEmail.Controls.Add(this.hlp_UseTLSImplicit);
			this.tabEmail.Controls.Add(this.chkUseTLSImplicit);
			this.tabEmail.Controls.Add(this.chkUseTLS);
			this.tabEmail.Controls.Add(this.lbSMTPPassword);
			this.tabEmail.Controls.Add(this.tbSMTPPassword);
			this.tabEmail.Controls.Add(this.lbSMTPUserName);
			this.tabEmail.Controls.Add(this.tbSMTPUserName);
			this.tabEmail.Controls.Add(this.chkUseAuth);
			this.tabEmail.Controls.Add(this.lbMailSend);
			this.tabEmail.Controls.Add(this.tbSMTPServer);
			this.tabEmail.Controls.Add(this.lbSMTPServer);
			this.tabEmail.Controls.Add(this.lbSMTPPort);
			this.tabEmail.Controls.Add(this.tbMailSend);
			this.tabEmail.Controls.Add(this.tbSMTPPort);
			this.tabEmail.Controls.Add(this.btnTestSmtp);
			this.tabEmail.Location = new System.Drawing.Point(4, 24);
			this.tabEmail.Name = EncodedStringTable.GetString(-1020395110);
			this.tabEmail.Size = new System.Drawing.Size(621, 255);
			this.tabEmail.TabIndex = 1;
			this.tabEmail.Text = EncodedStringTable.GetString(-1020394892);
			// 
			// hlp_UseTLSImplicit
			// 
			this.hlp_UseTLSImplicit.Image = ((System.Drawing.Image)(resources.GetObject(EncodedStringTable.GetString(-1020394912))));
			this.hlp_UseTLSImplicit.Location = new System.Drawing.Point(260, 218);
			this.hlp_UseTLSImplicit.Name = EncodedStringTable.GetString(-1020394940);
			this.hlp_UseTLSImplicit.Size = new System.Drawing.Size(26, 24);
			this.hlp_UseTLSImplicit.TabIndex = 32;
			this.hlp_UseTLSImplicit.TabStop = false;
			this.hlp_UseTLSImplicit.ToolTipText = resources.GetString(EncodedStringTable.GetString(-1020394958));
			// 
			// chkUseTLSImplicit
			// 
			this.chkUseTLSImplicit.AutoSize = true;
			this.chkUseTLSImplicit.Location = new System.Drawing.Point(28, 218);
			this.chkUseTLSImplicit.Name = EncodedStringTable.GetString(-1020394980);
			this.chkUseTLSImplicit.Size = new System.Drawing.Size(226, 19);
			this.chkUseTLSImplicit.TabIndex = 31;
			this.chkUseTLSImplicit.Text = EncodedStringTable.GetString(-1020394763);
			this.chkUseTLSImplicit.UseVisualStyleBackColor = true;
			// 
			// chkUseTLS
			// 
			this.chkUseTLS.AutoSize = true;
			this.chkUseTLS.Location = new System.Drawing.Point(9, 187);
			this.chkUseTLS.Name = EncodedStringTable.GetString(-1020374039);
			this.chkUseTLS.Size = new System.Drawing.Size(305, 19);
			this.chkUseTLS.TabIndex = 30;
			this.chkUseTLS.Text = EncodedStringTable.GetString(-1020394786);
			this.chkUseTLS.UseVisualStyleBackColor = true;
			this.chkUseTLS.CheckedChanged += new System.EventHandler(this.chkUseTLS_CheckedChanged);
			// 
			// lbSMTPPassword
			// 
			this.lbSMTPPassword.AutoSize = true;
			this.lbSMTPPassword.Location = new System.Drawing.Point(25, 146);
			this.lbSMTPPassword.Name = EncodedStringTable.GetString(-1020394864);
			this.lbSMTPPassword.Size = new System.Drawing.Size(60, 15);
			this.lbSMTPPassword.TabIndex = 23;
			this.lbSMTPPassword.Text = EncodedStringTable.GetString(-1020395258);
			// 
			// tbSMTPPassword
			// 
			this.tbSMTPPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tbSMTPPassword.Enabled = false;
			this.tbSMTPPassword.Location = new System.Drawing.Point(113, 143);
			this.tbSMTPPassword.Name = EncodedStringTable.GetString(-1020394865);
			this.tbSMTPPassword.Size = new System.Drawing.Size(277, 23);
			this.tbSMTPPassword.TabIndex = 24;
			this.tbSMTPPassword.UseSystemPasswordChar = true;
			// 
			// lbSMTPUserName
			// 
			this.lbSMTPUserName.AutoSize = true;
			this.lbSMTPUserName.Location = new System.Drawing.Point(25, 115);
			this.lbSMTPUserName.Name = EncodedStringTable.GetString(-1020394625);
			this.lbSMTPUserName.Size = new System.Drawing.Size(66, 15);
			this.lbSMTPUserName.TabIndex = 21;
			this.lbSMTPUserName.Text = EncodedStringTable.GetString(-1020395037);
			// 
			// tbSMTPUserName
			// 
			this.tbSMTPUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tbSMTPUserName.Enabled = false;
			this.tbSMTPUserName.Location = new System.Drawing.Point(113, 112);
			this.tbSMTPUserName.Name = EncodedStringTable.GetString(-1020394642);
			this.tbSMTPUserName.Size = new System.Drawing.Size(277, 23);
			this.tbSMTPUserName.TabIndex = 22;
			// 
			// chkUseAuth
			// 
			this.chkUseAuth.AutoSize = true;
			this.chkUseAuth.Location = new System.Drawing.Point(9, 84);
			this.chkUseAuth.Name = EncodedStringTable.GetString(-1020394663);
			this.chkUseAuth.Size = new System.Drawing.Size(140, 19);
			this.chkUseAuth.TabIndex = 20;
			this.chkUseAuth.Text = EncodedStringTable.GetString(-1020394676);
			this.chkUseAuth.UseVisualStyleBackColor = true;
			this.chkUseAuth.CheckedChanged += new System.EventHandler(this.chkUseAuth_CheckedChanged);
			// 
			// tabDatabase
			// 
			this.tabDatabase.BackColor = System.Drawing.SystemColors.Control;
			this.tabDatabase.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.tabDatabase.Controls.Add(this.hlp_PageRetention);
			this.tabDatabase.Controls.Add(this.lbSQLUserName);
			this.tabDatabase.Controls.Add(this.lbSQLAuthentication);
			this.tabDatabase.Controls.Add(this.lbSQLDatabase);
			this.tabDatabase.Controls.Add(this.lbSQLServer);
			this.tabDatabase.Controls.Add(this.lbRetentionDays);
			this.tabDatabase.Controls.Add(this.tbPageRetention);
			this.tabDatabase.Controls.Add(this.lbPageRetention);
			this.tabDatabase.Controls.Add(this.lbSQLUserNameCaption);
			this.tabDatabase.Controls.Add(this.lbSQLDatabaseCaption);
			this.tabDatabase.Controls.Add(this.lbSQLAuthenticationCaption);
			this.tabDatabase.Controls.Add(this.hLine2);
			this.tabDatabase.Controls.Add(this.lbSQLServerCaption);
			this.tabDatabase.Controls.Add(this.lbSQLSettings);
			this.tabDatabase.Controls.Add(this.chkEnableWrintToDB);
			this.tabDatabase.Controls.Add(this.chkWriteDesc);
			this.tabDatabase.Location = new System.Drawing.Point(4, 24);
			this.tabDatabase.Name = EncodedStringTable.GetString(-1020394719);
			this.tabDatabase.Size = new System.Drawing.Size(621, 255);
			this.tabDatabase.TabIndex = 3;
			this.tabDatabase.Text = EncodedStringTable.GetString(-1020394721);
			// 
			// lbSQLUserName
			// 
			this.lbSQLUserName.AutoSize = true;
			this.lbSQLUserName.Location = new System.Drawing.Point(164, 229);
			this.lbSQLUserName.Name = EncodedStringTable.GetString(-1020394742);
			this.lbSQLUserName.Size = new System.Drawing.Size(0, 15);
			this.lbSQLUserName.TabIndex = 165;
			// 
			// lbSQLAuthentication
			// 
			this.lbSQLAuthentication.AutoSize = true;
			this.lbSQLAuthentication.Location = new System.Drawing.Point(164, 198);
			this.lbSQLAuthentication.Name = EncodedStringTable.GetString(-1020394526);
			this.lbSQLAuthentication.Size = new System.Drawing.Size(0, 15);
			this.lbSQLAuthentication.TabIndex = 164;
			// 
			// lbSQLDatabase
			// 
			this.lbSQLDatabase.AutoSize = true;
			this.lbSQLDatabase.Location = new System.Drawing.Point(164, 167);
			this.lbSQLDatabase.Name = EncodedStringTable.GetString(-1020394548);
			this.lbSQLDatabase.Size = new System.Drawing.Size(0, 15);
			this.lbSQLDatabase.TabIndex = 163;
			// 
			// lbSQLServer
			// 
			this.lbSQLServer.AutoSize = true;
			this.lbSQLServer.Location = new System.Drawing.Point(164, 136);
			this.lbSQLServer.Name = EncodedStringTable.GetString(-1020394585);
			this.lbSQLServer.Size = new System.Drawing.Size(0, 15);
			this.lbSQLServer.TabIndex = 162;
			// 
			// lbRetentionDays
			// 
			this.lbRetentionDays.AutoSize = true;
			this.lbRetentionDays.Location = new System.Drawing.Point(158, 74);
			this.lbRetentionDays.Name = EncodedStringTable.GetString(-1020394623);
			this.lbRetentionDays.Size = new System.Drawing.Size(31, 15);
			this.lbRetentionDays.TabIndex = 161;
			this.lbRetentionDays.Text = EncodedStringTable.GetString(-1020394395);
			// 
			// tbPageRetention
			// 
			this.tbPageRetention.Location = new System.Drawing.Point(105, 71);
			this.tbPageRetention.Name = EncodedStringTable.GetString(-1020394386);
			this.tbPageRetention.Size = new System.Drawing.Size(49, 23);
			this.tbPageRetention.TabIndex = 3;
			this.tbPageRetention.Text = EncodedStringTable.GetString(-1020394419);
			this.tbPageRetention.TextChanged += new System.EventHandler(this.tbPageRetention_TextChanged);
			// 
			// lbPageRetention
			// 
			this.lbPageRetention.AutoSize = true;
			this.lbPageRetention.Location = new System.Drawing.Point(6, 74);
			this.lbPageRetention.Name = EncodedStringTable.GetString(-1020394444);
			this.lbPageRetention.Size = new System.Drawing.Size(92, 15);
			this.lbPageRetention.TabIndex = 159;
			this.lbPageRetention.Text = EncodedStringTable.GetString(-1020394450);
			// 
			// lbSQLUserNameCaption
			// 
			this.lbSQLUserNameCaption.AutoSize = true;
			this.lbSQLUserNameCaption.Location = new System.Drawing.Point(6, 229);
			this.lbSQLUserNameCaption.Name = EncodedStringTable.GetString(-1020394490);
			this.lbSQLUserNameCaption.Size = new System.Drawing.Size(66, 15);
			this.lbSQLUserNameCaption.TabIndex = 158;
			this.lbSQLUserNameCaption.Text = EncodedStringTable.GetString(-1020395037);
			// 
			// lbSQLDatabaseCaption
			// 
			this.lbSQLDatabaseCaption.AutoSize = true;
			this.lbSQLDatabaseCaption.Location = new System.Drawing.Point(6, 167);
			this.lbSQLDatabaseCaption.Name = EncodedStringTable.GetString(-1020394246);
			this.lbSQLDatabaseCaption.Size = new System.Drawing.Size(58, 15);
			this.lbSQLDatabaseCaption.TabIndex = 157;
			this.lbSQLDatabaseCaption.Text = EncodedStringTable.GetString(-1020394279);
			// 
			// lbSQLAuthenticationCaption
			// 
			this.lbSQLAuthenticationCaption.AutoSize = true;
			this.lbSQLAuthenticationCaption.Location = new System.Drawing.Point(6, 198);
			this.lbSQLAuthenticationCaption.Name = EncodedStringTable.GetString(-1020394295);
			this.lbSQLAuthenticationCaption.Size = new System.Drawing.Size(89, 15);
			this.lbSQLAuthenticationCaption.TabIndex = 156;
			this.lbSQLAuthenticationCaption.Text = EncodedStringTable.GetString(-1020394345);
			// 
			// hLine2
			// 
			this.hLine2.Location = new System.Drawing.Point(117, 113);
			this.hLine2.Name = EncodedStringTable.GetString(-1020394355);
			this.hLine2.Size = new System.Drawing.Size(486, 2);
			this.hLine2.TabIndex = 155;
			this.hLine2.TabStop = false;
			// 
			// lbSQLServerCaption
			// 
			this.lbSQLServerCaption.AutoSize = true;
			this.lbSQLServerCaption.Location = new System.Drawing.Point(6, 136);
			this.lbSQLServerCaption.Name = EncodedStringTable.GetString(-1020394137);
			this.lbSQLServerCaption.Size = new System.Drawing.Size(87, 15);
			this.lbSQLServerCaption.TabIndex = 4;
			this.lbSQLServerCaption.Text = EncodedStringTable.GetString(-1020394163);
			// 
			// lbSQLSettings
			// 
			this.lbSQLSettings.AutoSize = true;
			this.lbSQLSettings.Location = new System.Drawing.Point(6, 105);
			this.lbSQLSettings.Name = EncodedStringTable.GetString(-1020394184);
			this.lbSQLSettings.Size = new System.Drawing.Size(107, 15);
			this.lbSQLSettings.TabIndex = 3;
			this.lbSQLSettings.Text = EncodedStringTable.GetString(-1020394219);
			// 
			// chkEnableWrintToDB
			// 
			this.chkEnableWrintToDB.AutoSize = true;
			this.chkEnableWrintToDB.Font = new System.Drawing.Font(EncodedStringTable.GetString(-1020375454), 9F);
			this.chkEnableWrintToDB.ForeColor = System.Drawing.Color.Black;
			this.chkEnableWrintToDB.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.chkEnableWrintToDB.Location = new System.Drawing.Point(9, 12);
			this.chkEnableWrintToDB.Name = EncodedStringTable.GetString(-1020394225);
			this.chkEnableWrintToDB.Size = new System.Drawing.Size(278, 19);
			this.chkEnableWrintToDB.TabIndex = 0;
			this.chkEnableWrintToDB.Text = EncodedStringTable.GetString(-1020394011);
			this.chkEnableWrintToDB.UseVisualStyleBackColor = true;
			this.chkEnableWrintToDB.CheckedChanged += new System.EventHandler(this.chkEnableWrintToDB_CheckedChanged);
			// 
			// chkWriteDesc
			// 
			this.chkWriteDesc.AutoSize = true;
			this.chkWriteDesc.Font = new System.Drawing.Font(EncodedStringTable.GetString(-1020375454), 9F);
			this.chkWriteDesc.ForeColor = System.Drawing.Color.Black;
			this.chkWriteDesc.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.chkWriteDesc.Location = new System.Drawing.Point(9, 43);
			this.chkWriteDesc.Name = EncodedStringTable.GetString(-1020394061);
			this.chkWriteDesc.Size = new System.Drawing.Size(250, 19);
			this.chkWriteDesc.TabIndex = 1;
			this.chkWriteDesc.Text = EncodedStringTable.GetString(-1020394093);
			this.chkWriteDesc.UseVisualStyleBackColor = true;
			// 
			// tabAdditional
			// 
			this.tabAdditional.BackColor = System.Drawing.SystemColors.Control;
			this.tabAdditional.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.tabAdditional.Controls.Add(this.lbTime);
			this.tabAdditional.Controls.Add(this.dtpTime);
			this.tabAdditional.Controls.Add(this.chkCheckAgents);
			this.tabAdditional.Controls.Add(this.hlp_CheckAgents);
			this.tabAdditional.Location = new System.Drawing.Point(4, 24);
			this.tabAdditional.Name = EncodedStringTable.GetString(-1020393886);
			this.tabAdditional.Size = new System.Drawing.Size(621, 255);
			this.tabAdditional.TabIndex = 2;
			this.tabAdditional.Text = EncodedStringTable.GetString(-1020373825);
			// 
			// lbTime
			// 
			this.lbTime.AutoSize = true;
			this.lbTime.Font = new System.Drawing.Font(EncodedStringTable.GetString(-1020375454), 9F);
			this.lbTime.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lbTime.Location = new System.Drawing.Point(6, 43);
			this.lbTime.Name = EncodedStringTable.GetString(-1020393896);
			this.lbTime.Size = new System.Drawing.Size(183, 15);
			this.lbTime.TabIndex = 4;
			this.lbTime.Text = EncodedStringTable.GetString(-1020393929);
			// 
			// dtpTime
			// 
			this.dtpTime.CustomFormat = EncodedStringTable.GetString(-1020393959);
			this.dtpTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpTime.Location = new System.Drawing.Point(196, 40);
			this.dtpTime.Name = EncodedStringTable.GetString(-1020393976);
			this.dtpTime.ShowUpDown = true;
			this.dtpTime.Size = new System.Drawing.Size(88, 23);
			this.dtpTime.TabIndex = 5;
			// 
			// chkCheckAgents
			// 
			this.chkCheckAgents.Font = new System.Drawing.Font(EncodedStringTable.GetString(-1020375454), 9F);
			this.chkCheckAgents.ForeColor = System.Drawing.Color.Black;
			this.chkCheckAgents.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.chkCheckAgents.Location = new System.Drawing.Point(9, 12);
			this.chkCheckAgents.Name = EncodedStringTable.GetString(-1020393749);
			this.chkCheckAgents.Size = new System.Drawing.Size(212, 19);
			this.chkCheckAgents.TabIndex = 1;
			this.chkCheckAgents.Text = EncodedStringTable.GetString(-1020393789);
			this.chkCheckAgents.UseVisualStyleBackColor = true;
			// 
			// hlp_CheckAgents
			// 
			this.hlp_CheckAgents.Image = ((System.Drawing.Image)(resources.GetObject(EncodedStringTable.GetString(-1020393814))));
			this.hlp_CheckAgents.Location = new System.Drawing.Point(224, 13);
			this.hlp_CheckAgents.Name = EncodedStringTable.GetString(-1020393841);
			this.hlp_CheckAgents.Size = new System.Drawing.Size(19, 18);
			this.hlp_CheckAgents.TabIndex = 2;
			this.hlp_CheckAgents.TabStop = false;
			this.hlp_CheckAgents.ToolTipText = string.Empty;
			// 
			// hlp_MailReceive
			// 
			this.hlp_MailReceive.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.hlp_MailReceive.Image = ((System.Drawing.Image)(resources.GetObject(EncodedStringTable.GetString(-1020393606))));
			this.hlp_MailReceive.Location = new System.Drawing.Point(627, 74);
			this.hlp_MailReceive.Name = EncodedStringTable.GetString(-1020393637);
			this.hlp_MailReceive.Size = new System.Drawing.Size(22, 18);
			this.hlp_MailReceive.TabIndex = 32;
			this.hlp_MailReceive.TabStop = false;
			this.hlp_MailReceive.ToolTipText = EncodedStringTable.GetString(-1020393678);
			// 
			// hlp_PageRetention
			// 
			this.hlp_PageRetention.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.hlp_PageRetention.Image = ((System.Drawing.Image)(resources.GetObject(EncodedStringTable.GetString(-1020393714))));
			this.hlp_PageRetention.Location = new System.Drawing.Point(195, 75);
			this.hlp_PageRetention.Name = EncodedStringTable.GetString(-1020393490);
			this.hlp_PageRetention.Size = new System.Drawing.Size(26, 21);
			this.hlp_PageRetention.TabIndex = 33;
			this.hlp_PageRetention.TabStop = false;
			this.hlp_PageRetention.ToolTipText = EncodedStringTable.GetString(-1020393536);
			// 
			// MainDlg
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(654, 624);
			this.Controls.Add(this.hlp_MailReceive);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.tbTitle);
			this.Controls.Add(this.tbMailReceive);
			this.Controls.Add(this.lbTitle);
			this.Controls.Add(this.lbScopeInfo);
			this.Controls.Add(this.scopeList);
			this.Controls.Add(this.btnRemoveScope);
			this.Controls.Add(this.btnAddScope);
			this.Controls.Add(this.lbMailReceive);
			this.Controls.Add(this.btnChangeUserAccount);
			this.Controls.Add(this.chkEnable);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnClose);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.Font = new System.Drawing.Font(EncodedStringTable.GetString(-1020375454), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject(EncodedStringTable.GetString(-1020374615))));
			this.MaximizeBox = false;
			this.Name = EncodedStringTable.GetString(-1020393391);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Tag = string.Empty;
			this.Text = EncodedStringTable.GetString(-1020393401);
			this.tabControl.ResumeLayout(false);
			this.tabGeneralSettings.ResumeLayout(false);
			this.tabGeneralSettings.PerformLayout();
			this.tabEmail.ResumeLayout(false);
			this.tabEmail.PerformLayout();
			this.tabDatabase.ResumeLayout(false);
			this.tabDatabase.PerformLayout();
			this.tabAdditional.ResumeLayout(false);
			this.tabAdditional.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

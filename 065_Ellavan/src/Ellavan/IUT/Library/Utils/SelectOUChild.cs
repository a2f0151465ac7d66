/*
 * Modal dialog that adds one text entry to a list view owned by the caller. The constructors
 * choose a mode from the selection dialog type: File relabels the prompt, Services fills a combo
 * with the local services, and Exchange shows only the text box. In the default OUs mode the
 * Browse button opens a directory container browser and copies the chosen computer's dNSHostName
 * into the text box. The OK handler reads dsType and handles only the File, Services and Exchange
 * modes, checking the list for duplicates before adding; in File mode the entry must also pass the
 * path checks.
 */
using System;
using System.Web.Security;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using Ellavan.IUT.Library.Factories;
using Ellavan.PEA.Library.Factories;

namespace Ellavan.IUT.Library.Utils
{
	/// <summary>
	/// Summary description for CSelectOUChild.
	/// </summary>
	public partial class SelectOUChild : Form
	{
		/// <summary>
		/// Return codes compared with the browser's result; any other value makes the Browse
		/// handler return without changing the dialog.
		/// </summary>
		private const int DsResultOk = 1;
		private const int DsResultError = -1;

		/// <summary>
		/// Items are added straight into this caller-owned list, so the caller sees them as soon as
		/// OK succeeds.
		/// </summary>
		private ListView m_lvComputerList;
		private String m_sADPath;
		/// <summary>
		/// When false, Browse keeps reopening until an object whose class equals s_OU_CN is picked
		/// or the dialog is left.
		/// </summary>
		private bool m_nAllTypesAllowed;
		private PrivaLio.DirectoryObjectPicker.SelectionDialogType dsType;
		private IContainer components = null;
		private Button button1;
		private Button button2;
		private Label label1;
		private TextBox m_tbComputerName;
		private Button m_bBrowse;
		private Label label2;
		private CheckBox m_fAllService;
		private ComboBox cmbServicies;

		public SelectOUChild( ListView lvList, bool allTypesAllowed, String rootADsPath, String productDisplayNameTitle ) : this( lvList, allTypesAllowed, rootADsPath )
		{
			m_sProductDisplayNameTitle = productDisplayNameTitle;
		}

		public SelectOUChild( ListView lvList, bool allTypesAllowed, String rootADsPath, String strText, String strTitle, PrivaLio.DirectoryObjectPicker.SelectionDialogType type, String productDisplayNameTitle ) : this( lvList, allTypesAllowed, rootADsPath, strText, strTitle, type )
		{
			m_sProductDisplayNameTitle = productDisplayNameTitle;
		}

		/// <summary>
		/// When empty, File mode falls back to the form's Text as the caption of the owner-path
		/// error box.
		/// </summary>
		private String m_sProductDisplayNameTitle = String.Empty;
		/// <summary>
		/// Start path for the browser, and the object whose computer name prefixes the paths in
		/// IsOwnerPath.
		/// </summary>
		private String m_sRootDomain = String.Empty;

		/// <summary>
		/// Passes null text and title, so label2 and the caption keep their resource values.
		/// </summary>
		public SelectOUChild( ListView lvList, bool allTypesAllowed, String rootADsPath ) : this( lvList, allTypesAllowed, rootADsPath, null, null, PrivaLio.DirectoryObjectPicker.SelectionDialogType.OUs )
		{
		}

		/// <summary>
		/// InitializeComponent must run first, because every line after it sets properties on the
		/// controls it creates.
		/// </summary>
		public SelectOUChild( ListView lvList, bool allTypesAllowed, String rootADsPath, String strText, String strTitle, PrivaLio.DirectoryObjectPicker.SelectionDialogType type )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_lvComputerList = lvList;
			m_nAllTypesAllowed = allTypesAllowed;
			m_sRootDomain = rootADsPath;
			if( type == PrivaLio.DirectoryObjectPicker.SelectionDialogType.File )
			{
				label1.Text = COMMONRES.s_LabelText2;
			}
			else if( type == PrivaLio.DirectoryObjectPicker.SelectionDialogType.Services )
			{
				m_fAllService.Visible = true;
				cmbServicies.Visible = true;
				m_tbComputerName.Visible = false;
				// Only display names go into the combo, and they are later compared with list
				// items as plain strings.
				System.ServiceProcess.ServiceController[] services = System.ServiceProcess.ServiceController.GetServices();
				for( int i = 0; i < services.Length; i++ )
				{
					cmbServicies.Items.Add( services[i].DisplayName );
				}
			}
			else if( type == PrivaLio.DirectoryObjectPicker.SelectionDialogType.Exchange )
			{
				m_fAllService.Visible = false;
				cmbServicies.Visible = false;
				m_tbComputerName.Visible = true;
				label1.Visible = false;
			}
			if( strText != null )
			{
				label2.Text = strText;
			}

			if( strTitle != null )
			{
				Text = strTitle;
			}

			AcceptButton = button1;
			CancelButton = button2;

			// With Browse hidden, both inputs widen to 307 and the form and bottom controls move
			// up 18 pixels to close the empty row.
			if( type == PrivaLio.DirectoryObjectPicker.SelectionDialogType.Services || type == PrivaLio.DirectoryObjectPicker.SelectionDialogType.Exchange )
			{
				m_bBrowse.Visible = false;
				label1.Visible = false;
				m_tbComputerName.Width = 307;
				cmbServicies.Width = 307;
				button1.Text = COMMONRES.s_Ok;
				button2.Text = COMMONRES.s_Cancel;

				Height -= 18;
				button1.Top -= 18;
				button2.Top -= 18;
				m_fAllService.Top -= 18;
			}

			// Stored for OKButton_Click, which picks its validation branch from it.
			dsType = type;

			m_tbComputerName.Select( );
		}

		private void m_bBrowse_Click( object sender, EventArgs e )
		{
			PrivaLio.DsBrowseForContainer.DSBrowseInfo pDSBrowseInfo = new PrivaLio.DsBrowseForContainer.DSBrowseInfo();
			pDSBrowseInfo.dlgOwner = this.Handle;
			pDSBrowseInfo.caption = COMMONRES.s_DataBrowserCaption;
			pDSBrowseInfo.title = COMMONRES.s_DataBrowserHint;
			pDSBrowseInfo.flags = 0x1000000;

			// A non-empty root makes the browser start there; otherwise extra flag bits are ORed
			// into the flags.
			if( !String.IsNullOrEmpty( m_sRootDomain ) )
			{
				pDSBrowseInfo.rootPath = Marshal.StringToHGlobalAuto( m_sRootDomain );
			}
			else
			{
				pDSBrowseInfo.flags |= 0x00090000;
			}
			String path = String.Empty;

			int nRes =
					PrivaLio.DsBrowseForContainer.ShowDialog( ref pDSBrowseInfo,
									out path );

			if( !m_nAllTypesAllowed )
			{
				// Each non-OU pick shows a warning and reopens the browser with one more flag bit,
				// until an OU is chosen or the result is not OK.
				while( !pDSBrowseInfo.objectClass.Equals( COMMONRES.s_OU_CN ) && nRes == DsResultOk )
				{
					MessageBox.Show( this, COMMONRES.s_DataBrowserHint, m_sProductDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning );
					pDSBrowseInfo.flags |= 0x40000;
					nRes = PrivaLio.DsBrowseForContainer.ShowDialog( ref pDSBrowseInfo,
									out path );
				}
			}

			if( nRes == DsResultError )
			{
				MessageBox.Show( COMMONRES.s_NetworkThieves, m_sProductDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Error );
			}

			// An error is reported just above, but every non-OK result ends here with the text box
			// unchanged.
			if( nRes != DsResultOk )
			{
				return;
			}

			// The text box and m_sADPath change only when the path resolves to a non-empty host
			// name.
			if( !String.IsNullOrEmpty( path ) )
			{
				String _strTemp = this.GetComputerName( path );
				if( !String.IsNullOrEmpty( _strTemp ) )
				{
					m_tbComputerName.Text = _strTemp;
					m_sADPath = path;
				}
			}
		}

		/// <summary>
		/// Binds the path and runs a base-scope search with the computer filter, so only the object
		/// itself is tested. Returns its first dNSHostName value when both objectClass and
		/// dNSHostName are present, and an empty string for an empty path, no match, or any
		/// exception.
		/// </summary>
		private String GetComputerName( String strPath )
		{
			DirectoryEntry dirEntry = null;
			String[] strAttrib = null;
			String strComputerName = String.Empty;

			if( !String.IsNullOrEmpty( strPath ) )
			{
				try
				{
					dirEntry = LdapFactory.GetDirectoryEntry( strPath );
					strAttrib = new String[] { COMMONRES.s_dNSHostName, COMMONRES.s_displayname, COMMONRES.s_objectClass };

					SearchResult searchResult = ( new DirectorySearcher( dirEntry, COMMONRES.s_objectClass_computer, strAttrib, SearchScope.Base ) ).FindOne();
					if( searchResult != null )
					{
						if ( searchResult.Properties.Contains( COMMONRES.s_objectClass ) && searchResult.Properties.Contains( COMMONRES.s_dNSHostName ) )  
						{
							strComputerName = searchResult.Properties[COMMONRES.s_dNSHostName][0].ToString();
						}
					}
				}
				catch
				{
				}
			}

			return strComputerName;
		}

		private void button2_Click( object sender, EventArgs e )
		{
			this.Close();
		}

		/// <summary>
		/// Does nothing unless the text box has text or a service is selected; what happens next
		/// depends on dsType.
		/// </summary>
		private void OKButton_Click( object sender, EventArgs e )
		{
			if( ( !String.IsNullOrEmpty( m_tbComputerName.Text ) || !String.IsNullOrEmpty( (String)cmbServicies.SelectedItem ) ) )
			{
				if ( dsType == PrivaLio.DirectoryObjectPicker.SelectionDialogType.File)
				{
					// File entries must contain one of the two root markers; otherwise an error is
					// shown and the dialog stays open.
					if (m_tbComputerName.Text.Contains(COMMONRES.s_CurUserAllRoot) || m_tbComputerName.Text.Contains(COMMONRES.s_CurUserMyRoot))
					{
						if(IsOwnerPath(m_tbComputerName.Text))
						{
							String strTitleOpenFile = String.IsNullOrEmpty( m_sProductDisplayNameTitle ) ? Text : m_sProductDisplayNameTitle;
							MessageBox.Show( COMMONRES.s_OwnerData, strTitleOpenFile, MessageBoxButtons.OK, MessageBoxIcon.Error );
							return;
						}
						
						Boolean bExist = false;

						// Fill DG
						foreach( ListViewItem lvi in m_lvComputerList.Items )
						{
							// Duplicate test is an exact, case-sensitive match on the item's Text.
							if( lvi.Text == m_tbComputerName.Text )
							{
								bExist = true;
								break;
							}
						}
						if (!bExist)
						{
							// Only File mode closes the dialog after adding; the Services and
							// Exchange branches leave it open for more entries.
							m_lvComputerList.Items.Add( m_tbComputerName.Text );
							this.Close();
						}
						else
						{
							bExist = false;
							MessageBox.Show(this,COMMONRES.s_AlreadyExistPath, m_sProductDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Information );
						}
					}
					else
					{
						MessageBox.Show( this, COMMONRES.s_CurUserAllRoot2, m_sProductDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Error  );
					}
				}
				else if(dsType == PrivaLio.DirectoryObjectPicker.SelectionDialogType.Services)
				{
					String _strTemp = String.Empty;
					// A checked box means the typed text is used instead of the combo selection.
					if(m_fAllService.Checked)
					{
						_strTemp = m_tbComputerName.Text;	
					}
					else
					{
						_strTemp = (String)cmbServicies.SelectedItem;
					}
					Boolean bExist = false;

					// Fill DG
					foreach( ListViewItem lvi in m_lvComputerList.Items )
					{
						if( _strTemp == lvi.Text )
						{
							bExist = true;
							break;
						}
					}

					if(!bExist)
					{
						m_lvComputerList.Items.Add( _strTemp );
					}
					else
					{
						bExist = false;
						MessageBox.Show( COMMONRES.s_AlreadyExistService, m_sProductDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Information );
					}
				}
				else if(dsType == PrivaLio.DirectoryObjectPicker.SelectionDialogType.Exchange)
				{
					String _strTemp = m_tbComputerName.Text;
					Boolean bExist = false;

					// Fill DG
					foreach( ListViewItem lvi in m_lvComputerList.Items )
					{
						if( _strTemp == lvi.Text )
						{
							bExist = true;
							break;
						}
					}

					if(!bExist)
					{
						m_lvComputerList.Items.Add( _strTemp );
					}
					else
					{
						bExist = false;
						MessageBox.Show( COMMONRES.s_AlreadyExistService, m_sProductDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Information );
					}
				}
			}
		}

		/// <summary>
		/// Appends each of four suffixes to the computer name resolved from m_sRootDomain and
		/// compares the result with strPath, ignoring case through ToUpperInvariant. If the root
		/// does not resolve, the name is empty, so strPath matches only when it equals a bare
		/// suffix.
		/// </summary>
		private Boolean IsOwnerPath(String strPath)
		{
			String _strOwnerPath = GetComputerName(m_sRootDomain);

			String[] strArray = new String[] { COMMONRES.s_CurUser_All_Check,
                                               COMMONRES.s_CurUser_F_Check, 
                                               COMMONRES.s_CurUser_H_Check, 
                                               COMMONRES.s_CurUser_P_Check };

			foreach( String _str in strArray)
			{
				if( strPath.ToUpperInvariant() == ( _strOwnerPath + _str ).ToUpperInvariant())
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// The box and combo are shown one at a time: checked shows the text box, unchecked shows
		/// the combo.
		/// </summary>
		private void m_fAllService_CheckedChanged(object sender, EventArgs e)
		{
			this.cmbServicies.Visible = !this.m_fAllService.Checked;
			this.m_tbComputerName.Visible = this.m_fAllService.Checked;
		}

		/// <summary>
		/// Frees the designer components container before the base Form cleanup.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Creates the controls, applies localized resources under looked-up names, and wires the
		/// Click and CheckedChanged handlers; layout is suspended until every control has been
		/// added.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager( typeof( SelectOUChild ) );
			this.button1 = new Button();
			this.button2 = new Button();
			this.label1 = new Label();
			this.m_tbComputerName = new TextBox();
			this.m_bBrowse = new Button();
			this.label2 = new Label();
			this.m_fAllService = new CheckBox();
			this.cmbServicies = new ComboBox();
			this.SuspendLayout();
			//
			// button1
			//
			resources.ApplyResources( this.button1, ResourceStrings.Lookup( 1475275487 ) );
			this.button1.Name = ResourceStrings.Lookup( 1475275487 );
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new EventHandler( this.OKButton_Click );
			//
			// button2
			//
			this.button2.DialogResult = DialogResult.Cancel;
			resources.ApplyResources( this.button2, ResourceStrings.Lookup( 1475275459 ) );
			this.button2.Name = ResourceStrings.Lookup( 1475275459 );
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new EventHandler( this.button2_Click );
			//
			// label1
			//
			resources.ApplyResources( this.label1, ResourceStrings.Lookup( 1475275755 ) );
			this.label1.Name = ResourceStrings.Lookup( 1475275755 );
			//
			// m_tbComputerName
			//
			resources.ApplyResources( this.m_tbComputerName, ResourceStrings.Lookup( 1475275674 ) );
			this.m_tbComputerName.Name = ResourceStrings.Lookup( 1475275674 );
			//
			// m_bBrowse
			//
			resources.ApplyResources( this.m_bBrowse, ResourceStrings.Lookup( 1475275659 ) );
			this.m_bBrowse.Name = ResourceStrings.Lookup( 1475275659 );
			this.m_bBrowse.UseVisualStyleBackColor = true;
			this.m_bBrowse.Click += new EventHandler( this.m_bBrowse_Click );
			//
			// label2
			//
			resources.ApplyResources( this.label2, ResourceStrings.Lookup( 1475275687 ) );
			this.label2.Name = ResourceStrings.Lookup( 1475275687 );
			//
			// m_fAllService
			//
			resources.ApplyResources( this.m_fAllService, ResourceStrings.Lookup( 1475275605 ) );
			this.m_fAllService.Name = ResourceStrings.Lookup( 1475275605 );
			this.m_fAllService.UseVisualStyleBackColor = true;
			this.m_fAllService.CheckedChanged += new EventHandler( this.m_fAllService_CheckedChanged );
			//
			// cmbServicies
			//
			this.cmbServicies.FormattingEnabled = true;
			resources.ApplyResources( this.cmbServicies, ResourceStrings.Lookup( 1475275610 ) );
			this.cmbServicies.Name = ResourceStrings.Lookup( 1475275610 );
			//
			// SelectOUChild
			//
			this.AcceptButton = this.button1;
			resources.ApplyResources( this, ResourceStrings.Lookup( 1475275434 ) );
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.button2;
			this.Controls.Add( this.m_fAllService );
			this.Controls.Add( this.label2 );
			this.Controls.Add( this.m_bBrowse );
			this.Controls.Add( this.m_tbComputerName );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.button2 );
			this.Controls.Add( this.button1 );
			this.Controls.Add( this.cmbServicies );
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = ResourceStrings.Lookup( 1475275638 );
			this.ShowInTaskbar = false;
			this.ResumeLayout( false );
			this.PerformLayout();
		}
	}
}

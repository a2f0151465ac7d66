/*
 * A modal WinForms dialog for building a list of directory entries (OUs, containers, computers,
 * users or groups) in a ListView, seeded from the strings in a caller-supplied ArrayList. Add
 * chooses its path by SelectionDialogType: OU and computer types open a SelectOUChild window that
 * is handed the ListView itself, while the others open a directory object picker and add a
 * domain-qualified name built from the picked entry. Import reads a text file and either adds its
 * lines directly (ChildOUs) or resolves each line to a SID and back to an account name. On OK the
 * caller's ArrayList is cleared and refilled in place with the distinct non-empty ListView texts.
 */
using PrivaLio;
using PrivaLio.DirectoryObjectPicker;
using DirectoryObjectPicker = PrivaLio.DirectoryObjectPicker;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

namespace Ellavan.PEA.Library.Utils
{
	public class OUSelection : Form
	{
		/// <summary>
		/// The caller's own list instance: read in the constructor to fill the ListView and
		/// rewritten by btnOK_Click. The non-ChildOUs import also appends SIDs to it directly.
		/// </summary>
		private ArrayList _items;

		/// <summary>
		/// Decides which window Add opens, which object types the picker allows, and how Import
		/// parses the chosen file.
		/// </summary>
		private SelectionDialogType _dialogType;

		private IContainer components;

		private Button btnOK;

		private Button btnCancel;

		private ListView lstbxObjects;

		private Button btnAdd;

		private Button btnRemove;

		private Label lblText;

		private ColumnHeader Items;

		private Button iectBtnImport;

		/// <summary>
		/// ADsPath of each entry added through the object picker, appended next to its ListView
		/// text. Removal, import and SelectOUChild do not touch it, so its indexes need not match
		/// the ListView rows.
		/// </summary>
		public List<string> Paths = new List<string>();

		private string _productDispName = string.Empty;

		/// <summary>
		/// Root passed to the constructor. When non-empty it is forwarded to SelectOUChild and used
		/// by ConfigurePickerDialog to look up a target computer.
		/// </summary>
		private string _rootCtrl = string.Empty;

		/// <summary>
		/// Write-only. The ComputersOU type already shows the button in the constructor, and
		/// setting false afterwards hides it again.
		/// </summary>
		public bool ShowImportButton
		{
			set => this.iectBtnImport.Visible = value;
		}

		/// <summary>
		/// Chains to the main constructor with an empty root, then sets the product name. The main
		/// constructor never reads _productDispName, so setting it afterwards is harmless.
		/// </summary>
		public OUSelection(ArrayList items, string prodDisplName, SelectionDialogType type, string title, string text)
			: this(items, type, title, text, string.Empty)
		{
			this._productDispName = prodDisplName;
		}

		public OUSelection(ArrayList items, string prodDisplName, SelectionDialogType type, string title, string text, string root)
			: this(items, type, title, text, root)
		{
			this._productDispName = prodDisplName;
		}

		/// <summary>
		/// Main constructor. InitializeComponent must run first because every later step uses the
		/// controls it creates.
		/// </summary>
		public OUSelection(ArrayList items, SelectionDialogType type, string title, string text, string root)
		{
			this.InitializeComponent();
			if (type == SelectionDialogType.ComputersOU)
			{
				iectBtnImport.Visible = true;
			}

			this._items = items;
			this._dialogType = type;
			// A null root and an empty root both leave _rootCtrl at its empty default.
			if (root == null)
			{
				root = string.Empty;
			}
			else
			{
				this._rootCtrl = root;
			}
			// Each element is cast to string, so a non-string element throws here. Null and empty
			// strings are skipped, and duplicates are kept until OK.
			foreach (string item in this._items)
			{
				if (!string.IsNullOrEmpty(item))
				{
					this.lstbxObjects.Items.Add(item);
				}
			}
			base.Text = title;
			this.lblText.Text = text;
			this.lstbxObjects.Columns[0].Text = this._dialogType.getSelectionDialogTypeTitle();
			// Stays disabled until lstbxObjects_ItemSelectionChanged sees a selection.
			this.btnRemove.Enabled = false;
		}

		/// <summary>
		/// Single-select picker over all locations, defaulting to the joined domain. Types without
		/// a case keep the picker's default object types.
		/// </summary>
		private void ConfigurePickerDialog(DirectoryObjectPicker.DirectoryObjectPickerDialog dialog, SelectionDialogType selectionDialogType)
		{
			dialog.AllowedLocations = DirectoryObjectPicker.Locations.All;
			dialog.DefaultLocations = DirectoryObjectPicker.Locations.JoinedDomain;
			dialog.MultiSelect = false;
			// With a root set, searches under it for one entry and uses one of its properties as
			// the picker's TargetComputer. Any failure is swallowed, so the picker falls back to
			// its default target.
			if (!string.IsNullOrEmpty(this._rootCtrl))
			{
				try
				{
					DirectoryEntry dirEntry = new DirectoryEntry(this._rootCtrl);
					DirectorySearcher directorySearcher = new DirectorySearcher(dirEntry, ResourceStringLoader.GetString(1030581536));
					if (directorySearcher.FindOne() is SearchResult searchResult)
					{
						dialog.TargetComputer = searchResult.Properties[ResourceStringLoader.GetString(1030566595)][0].ToString();
					}
				}
				catch
				{
				}
			}
			switch (selectionDialogType)
			{
			case SelectionDialogType.Groups:
				dialog.AllowedObjectTypes = (DirectoryObjectPicker.ObjectTypes.Groups | DirectoryObjectPicker.ObjectTypes.BuiltInGroups);
				dialog.DefaultObjectTypes = (DirectoryObjectPicker.ObjectTypes.Groups | DirectoryObjectPicker.ObjectTypes.BuiltInGroups);
				break;
			case SelectionDialogType.Users:
				dialog.AllowedObjectTypes = DirectoryObjectPicker.ObjectTypes.Users;
				dialog.DefaultObjectTypes = DirectoryObjectPicker.ObjectTypes.Users;
				break;
			case SelectionDialogType.UsersAndGroups:
				dialog.AllowedObjectTypes = (DirectoryObjectPicker.ObjectTypes.Users | DirectoryObjectPicker.ObjectTypes.Groups | DirectoryObjectPicker.ObjectTypes.BuiltInGroups);
				dialog.DefaultObjectTypes = (DirectoryObjectPicker.ObjectTypes.Users | DirectoryObjectPicker.ObjectTypes.Groups | DirectoryObjectPicker.ObjectTypes.BuiltInGroups);
				break;
			case SelectionDialogType.ComputersOU:
				dialog.AllowedObjectTypes = DirectoryObjectPicker.ObjectTypes.Computers;
				dialog.DefaultObjectTypes = DirectoryObjectPicker.ObjectTypes.Computers;
				break;
			}
		}

		private void btnAdd_Click(object sender, EventArgs e)
		{
			try
			{
				// SelectOUChild adds to lstbxObjects directly. Only the OUs type passes
				// allTypesAllowed false.
				if (this._dialogType == SelectionDialogType.OUs)
				{
					new SelectOUChild(this.lstbxObjects, allTypesAllowed: false, this._rootCtrl, this._productDispName)
					{
						Icon = base.Icon,
						ShowIcon = base.ShowIcon
					}.ShowDialog(this);
				}
				else if (this._dialogType == SelectionDialogType.ChildOUs)
				{
					new SelectOUChild(this.lstbxObjects, allTypesAllowed: true, this._rootCtrl, this._productDispName)
					{
						Icon = base.Icon,
						ShowIcon = base.ShowIcon
					}.ShowDialog(this);
				}
				else if (this._dialogType == SelectionDialogType.ContainersAndOUs)
				{
					// Container and OU LDAP strings are passed for this type, while the two
					// computer types pass their computer equivalents.
					new SelectOUChild(this.lstbxObjects, allTypesAllowed: true, this._rootCtrl, OUSSaveLoad.getStaticOuLdapString(), OUSSaveLoad.getStaticContainerLdapString(), this._dialogType, this._productDispName)
					{
						Icon = base.Icon,
						ShowIcon = base.ShowIcon
					}.ShowDialog(this);
				}
				else if (this._dialogType == SelectionDialogType.ComputersOUAndForDynamic)
				{
					new SelectOUChild(this.lstbxObjects, allTypesAllowed: true, this._rootCtrl, OUSSaveLoad.getComputerOuLdapString(), OUSSaveLoad.getComputerContainerLdapString(), this._dialogType, this._productDispName)
					{
						Icon = base.Icon,
						ShowIcon = base.ShowIcon
					}.ShowDialog(this);
				}
				else if (this._dialogType == SelectionDialogType.ComputersOU)
				{
					new SelectOUChild(this.lstbxObjects, allTypesAllowed: true, this._rootCtrl, OUSSaveLoad.getComputerOuLdapString(), OUSSaveLoad.getComputerContainerLdapString(), this._dialogType, this._productDispName)
					{
						Icon = base.Icon,
						ShowIcon = base.ShowIcon
					}.ShowDialog(this);
				}
				else
				{
					DirectoryObjectPicker.DirectoryObjectPickerDialog directoryObjectPickerDialog = new DirectoryObjectPicker.DirectoryObjectPickerDialog();
					this.ConfigurePickerDialog(directoryObjectPickerDialog, this._dialogType);
					// Cancelling the picker adds nothing.
					if (directoryObjectPickerDialog.ShowDialog(this) != DialogResult.OK)
					{
						return;
					}
					string text = string.Empty;
					DirectoryObjectPicker.DirectoryObject[] selectedObjects = directoryObjectPickerDialog.SelectedObjects;
					// Only the first selected object is used, since MultiSelect is off. Any
					// exception from here on is caught by the handler below.
					DirectoryEntry directoryEntry = new DirectoryEntry(selectedObjects[0].Path);
					if (directoryEntry != null)
					{
						string[] defaultLoadPropertyCollection = new string[2]
						{
							ResourceStringLoader.GetString(1030581507),
							ResourceStringLoader.GetString(1030581998)
						};
						// Loads just the two properties. A display name is built only when both
						// are present.
						directoryEntry.RefreshCache(defaultLoadPropertyCollection);
						if (directoryEntry.Properties.Contains(defaultLoadPropertyCollection[0]))
						{
							if (directoryEntry.Properties.Contains(defaultLoadPropertyCollection[1]))
							{
								string text2 = directoryEntry.Properties[defaultLoadPropertyCollection[1]][0].ToString();
								// Keeps the text before the first '/': "a/b" becomes "a". With no
								// '/', IndexOf returns -1 and Remove throws, which the outer
								// handler catches.
								text2 = text2.Remove(text2.IndexOf('/'));
								text2 = ResourceStringLoader.GetString(1030567052) + text2.Replace(ResourceStringLoader.GetString(1030562050), ResourceStringLoader.GetString(1030582010));
								if (!string.IsNullOrEmpty(AD_Utils.GetDomainNetBiosName(text2)))
								{
									text = AD_Utils.GetDomainNetBiosName(text2) + ResourceStringLoader.GetString(1030559584) + directoryEntry.Properties[defaultLoadPropertyCollection[0]][0].ToString();
								}
								else
								{
									// With no NetBIOS name, the user is warned and text stays
									// empty, so nothing is added.
									MessageBox.Show(directoryEntry.Properties[defaultLoadPropertyCollection[1]][0].ToString() + ResourceStringLoader.GetString(1030581967), OUSSaveLoad.getProductName(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								}
							}
						}
						if (!string.IsNullOrEmpty(text))
						{
							// Duplicate check is an exact, case-sensitive match. The message title
							// uses the product display name when one is set.
							foreach (ListViewItem item in this.lstbxObjects.Items)
							{
								if (text.Equals(item.Text))
								{
									string text5 = OUSSaveLoad.getProductName();
									if (!string.IsNullOrEmpty(this._productDispName))
									{
										text5 = this._productDispName;
									}
									System.Windows.Forms.MessageBox.Show(this, OUSSaveLoad.getDuplicateItemMessage(), text5, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
									return;
								}
							}
							this.lstbxObjects.Items.Add(text);
							this.Paths.Add(directoryObjectPickerDialog.SelectedObjects[0].Path);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are only traced, and the form is re-enabled so the dialog stays usable.
				Trace.TraceError(ResourceStringLoader.GetString(1030581949) + ex.Message);
				Trace.TraceError(ResourceStringLoader.GetString(1030579072) + ex.StackTrace);
				this.Enabled = true;
			}
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			if (this.lstbxObjects.SelectedItems.Count <= 0)
			{
				return;
			}
			foreach (ListViewItem selectedItem in this.lstbxObjects.SelectedItems)
			{
				this.lstbxObjects.Items.Remove(selectedItem);
			}
			// Selecting the first remaining item raises ItemSelectionChanged, which keeps Remove
			// enabled and the keyboard focus in the list.
			if (this.lstbxObjects.Items.Count > 0)
			{
				this.lstbxObjects.Items[0].Selected = true;
				this.lstbxObjects.FocusedItem = this.lstbxObjects.Items[0];
			}
			this.lstbxObjects.Select();
		}

		/// <summary>
		/// btnOK carries DialogResult.OK, so the caller sees OK after Close. Example: rows "A",
		/// "A", "" leave _items as ["A"].
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			this._items.Clear();
			foreach (ListViewItem item in this.lstbxObjects.Items)
			{
				if (!(item.Text != string.Empty))
				{
					continue;
				}
				if (!this._items.Contains(item.Text))
				{
					this._items.Add(item.Text);
				}
			}
			this.Close();
		}

		/// <summary>
		/// Escapes LDAP filter metacharacters as backslash plus two hex digits: "a*(b)" becomes
		/// "a\2a\28b\29". Null or empty input is returned unchanged.
		/// </summary>
		private static string EscapeLdapFilterValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			StringBuilder builder = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				switch (c)
				{
				case '\\':
					builder.Append("\\5c");
					break;
				case '*':
					builder.Append("\\2a");
					break;
				case '(':
					builder.Append("\\28");
					break;
				case ')':
					builder.Append("\\29");
					break;
				case '\0':
					builder.Append("\\00");
					break;
				default:
					builder.Append(c);
					break;
				}
			}
			return builder.ToString();
		}

		private SecurityIdentifier FindAccountSid(string acc)
		{
			SecurityIdentifier securityIdentifier = null;
			DirectoryEntry directoryEntry = new DirectoryEntry();
			// Read outside the try, so a failure here reaches the caller instead of the message
			// box.
			string contextName = (string)directoryEntry.Properties[ResourceStringLoader.GetString(1030581907)][0];
			try
			{
				// The account is escaped before going into the filter, so wildcards or parentheses
				// in it match literally.
				DirectorySearcher directorySearcher = new DirectorySearcher(string.Format(ResourceStringLoader.GetString(1030581866), EscapeLdapFilterValue(acc)));
				SearchResult obj = directorySearcher.FindOne();
				// No match makes FindOne return null, and the property access then throws. That
				// failure, like this explicit throw, ends in the message box and a null return.
				if (int.Parse(obj.Properties[ResourceStringLoader.GetString(1030581824)][0].ToString()) <= 0)
				{
					throw new Exception(ResourceStringLoader.GetString(1030581807));
				}
				securityIdentifier = new SecurityIdentifier((byte[])obj.Properties[ResourceStringLoader.GetString(1030561821)][0], 0);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ResourceStringLoader.GetString(1030581816) + ex.ToString());
				MessageBox.Show(string.Format(OUSSaveLoad.getAccountNotFoundMessage(), contextName, acc), this._productDispName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			return securityIdentifier;
		}

		/// <summary>
		/// Resolves the SID to an NTAccount name. When the name ends with the configured suffix,
		/// exactly one trailing character is dropped. Any failure returns the input SID string
		/// unchanged.
		/// </summary>
		private string GetAccountName(string SID)
		{
			SecurityIdentifier securityIdentifier = null;
			string text = string.Empty;
			try
			{
				securityIdentifier = new SecurityIdentifier(SID);
				string message = ResourceStringLoader.GetString(1030582245) + securityIdentifier?.ToString();
				Trace.TraceInformation(message);
				NTAccount nTAccount = securityIdentifier.Translate(typeof(NTAccount)) as NTAccount;
				Trace.TraceInformation(ResourceStringLoader.GetString(1030582266) + nTAccount.Value);
				text = nTAccount.Value;
				if (text.EndsWith(ResourceStringLoader.GetString(1030582234)))
				{
					text = text.Remove(text.Length - 1);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ResourceStringLoader.GetString(1030582226) + ex.ToString());
				text = SID;
			}
			return text;
		}

		private IEnumerable<string> GetAccountSids(string text)
		{
			string[] stringSeparators = new string[1] { Environment.NewLine };
			// Splits on Environment.NewLine only and drops empty lines. Whitespace-only lines are
			// kept as accounts.
			string[] obj = text.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);
			List<string> list = new List<string>();
			try
			{
				string[] array = obj;
				foreach (string acc in array)
				{
					SecurityIdentifier securityIdentifier = this.FindAccountSid(acc);
					// FindAccountSid returns null for an unknown account, and ToString then
					// throws. The catch below returns an empty list, so one bad line discards the
					// whole import.
					list.Add(securityIdentifier.ToString());
				}
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ResourceStringLoader.GetString(1030582172) + ex.ToString());
				return new List<string>();
			}
			return list;
		}

		private void iectBtnImport_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = ResourceStringLoader.GetString(1030582089);
			if (openFileDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			// The ChildOUs branch reads the file a second time through File.ReadAllLines. Only the
			// other branch uses this reader.
			using (StreamReader streamReader = new StreamReader(openFileDialog.FileName, Encoding.Default))
			{
				if (this._dialogType == SelectionDialogType.ChildOUs)
				{
					string[] array = File.ReadAllLines(openFileDialog.FileName, Encoding.Default);
					for (int i = 0; i < array.Length; i++)
					{
						string text = array[i].Trim();
						// A non-empty line without the required marker aborts the import, but rows
						// added from earlier lines stay. A blank line passes this check and is
						// added as an empty row, which btnOK_Click later skips.
						if (!string.IsNullOrEmpty(text) && !text.Contains(ResourceStringLoader.GetString(1030567909)))
						{
							MessageBox.Show(ResourceStringLoader.GetString(1030582070), this._productDispName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
							return;
						}
						bool flag = false;
						foreach (ListViewItem item in this.lstbxObjects.Items)
						{
							if (item.Text.Equals(text))
							{
								flag = true;
							}
						}
						if (!flag)
						{
							this.lstbxObjects.Items.Add(text);
						}
					}
				}
				else
				{
					string content = streamReader.ReadToEnd();
					// The cast holds because GetAccountSids always returns a List<string>.
					List<string> list = (List<string>)this.GetAccountSids(content);
					string text2 = string.Empty;
					bool flag2 = false;
					foreach (string item2 in list)
					{
						// SIDs go to _items directly, while the ListView shows the resolved name,
						// or the SID itself when resolution fails.
						this._items.Add(item2);
						text2 = this.GetAccountName(item2);
						flag2 = false;
						foreach (ListViewItem item3 in this.lstbxObjects.Items)
						{
							if (item3.Text.Equals(text2))
							{
								flag2 = true;
							}
						}
						if (!flag2)
						{
							this.lstbxObjects.Items.Add(text2);
						}
					}
				}
			}
		}

		/// <summary>
		/// Remove is enabled exactly while at least one row is selected.
		/// </summary>
		private void lstbxObjects_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			if (this.lstbxObjects.SelectedIndices.Count > 0)
			{
				this.btnRemove.Enabled = true;
			}
			else
			{
				this.btnRemove.Enabled = false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-style layout. Control names and resource keys come from ResourceStringLoader.
		/// The OK and Cancel buttons carry DialogResults and serve as AcceptButton and
		/// CancelButton, so Enter and Esc close the dialog with those results.
		/// </summary>
		private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(OUSelection));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lstbxObjects = new System.Windows.Forms.ListView();
            this.Items = new System.Windows.Forms.ColumnHeader();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.lblText = new System.Windows.Forms.Label();
            this.iectBtnImport = new System.Windows.Forms.Button();
            this.SuspendLayout();
            componentResourceManager.ApplyResources(this.btnOK, ResourceStringLoader.GetString(1030559321));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Name = ResourceStringLoader.GetString(1030559321);
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            componentResourceManager.ApplyResources(this.btnCancel, ResourceStringLoader.GetString(1030559305));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = ResourceStringLoader.GetString(1030559305);
            this.btnCancel.UseVisualStyleBackColor = true;
            componentResourceManager.ApplyResources(this.lstbxObjects, ResourceStringLoader.GetString(1030580428));
            this.lstbxObjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Items});
            this.lstbxObjects.FullRowSelect = true;
            this.lstbxObjects.GridLines = true;
            this.lstbxObjects.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lstbxObjects.HideSelection = false;
            this.lstbxObjects.Name = ResourceStringLoader.GetString(1030580428);
            this.lstbxObjects.UseCompatibleStateImageBehavior = false;
            this.lstbxObjects.View = System.Windows.Forms.View.Details;
            this.lstbxObjects.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lstbxObjects_ItemSelectionChanged);
            componentResourceManager.ApplyResources(this.Items, ResourceStringLoader.GetString(1030580447));
            componentResourceManager.ApplyResources(this.btnAdd, ResourceStringLoader.GetString(1030580395));
            this.btnAdd.Name = ResourceStringLoader.GetString(1030580395);
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            componentResourceManager.ApplyResources(this.btnRemove, ResourceStringLoader.GetString(1030580415));
            this.btnRemove.Name = ResourceStringLoader.GetString(1030580415);
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            componentResourceManager.ApplyResources(this.lblText, ResourceStringLoader.GetString(1030580400));
            this.lblText.Name = ResourceStringLoader.GetString(1030580400);
            componentResourceManager.ApplyResources(this.iectBtnImport, ResourceStringLoader.GetString(1030580354));
            this.iectBtnImport.Name = ResourceStringLoader.GetString(1030580354);
            this.iectBtnImport.UseVisualStyleBackColor = true;
            this.iectBtnImport.Click += new System.EventHandler(this.iectBtnImport_Click);
            componentResourceManager.ApplyResources(this, ResourceStringLoader.GetString(1030559649));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.iectBtnImport);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.lstbxObjects);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = ResourceStringLoader.GetString(1030580371);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }
    }
}

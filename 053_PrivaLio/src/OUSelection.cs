/*
 * A modal WinForms dialog that edits a caller-supplied ArrayList of directory object names shown
 * in a single-column ListView. The constructor loads the list's non-empty strings, and OK writes
 * the ListView text back into the same ArrayList, without blanks or repeats. Add opens a
 * SelectOUChild dialog for the OU, Container, Service, Server and Computer types. Other types use
 * a directory object picker set up by SetDOPDSearchScope, and each picked object's ADsPath is
 * appended to Paths. Import reads a text file either as dotted names (Container) or as account
 * names resolved to SIDs and then to NT account names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using PrivaLio.DirectoryObjectPicker;

namespace PrivaLio
{
	public class OUSelection : Form
	{
		/// <summary>
		/// The caller's list, held by reference: ok_Click clears and refills it, and the SID import
		/// path appends to it directly, so the caller sees these changes after the dialog closes.
		/// </summary>
		private ArrayList items;

		private SelectionDialogType currentType;

		private IContainer components;

		private Button ok;

		private Button cancel;

		private ListView listItems;

		private Button additem;

		private Button remove;

		private Label infoLabel;

		private ColumnHeader columnHeader;

		private Button btnImport;

		/// <summary>
		/// Caption for message boxes, also passed to SelectOUChild; it stays empty when only the
		/// five-argument constructor is used.
		/// </summary>
		private string prodDisplName = string.Empty;

		/// <summary>
		/// ADsPath of each object added through the picker; Remove does not take entries out, and
		/// imports and SelectOUChild do not add to it.
		/// </summary>
		public List<string> Paths = new List<string>();

		/// <summary>
		/// LDAP path that scopes lookups; empty means no scope is applied.
		/// </summary>
		private string root = string.Empty;

		/// <summary>
		/// Chains to the main constructor with an empty root, then sets prodDisplName once that
		/// constructor has run.
		/// </summary>
		public OUSelection(ArrayList items, string prodDisplName, SelectionDialogType type, string title, string text)
			: this(items, type, title, text, string.Empty)
		{
			this.prodDisplName = prodDisplName;
		}

		public OUSelection(ArrayList items, SelectionDialogType type, string title, string text, string root)
		{
			InitializeComponent();
			if (type == SelectionDialogType.Computer)
			{
				btnImport.Visible = true;
			}
			this.items = items;
			currentType = type;
			// When root is null, only the parameter is reassigned, so the field keeps its
			// string.Empty initializer.
			if (root == null)
			{
				root = string.Empty;
			}
			else
			{
				this.root = root;
			}
			// Each element is cast to string, so a non-string element throws; null and empty
			// entries are skipped.
			foreach (string item in this.items)
			{
				if (!string.IsNullOrEmpty(item))
				{
					listItems.Items.Add(item);
				}
			}
			base.Text = title;
			infoLabel.Text = text;
			listItems.Columns[0].Text = currentType.getSelectionDialogTypeTitle();
			remove.Enabled = false;
		}

		public bool ShowImportButton
		{
			set
			{
				btnImport.Visible = value;
			}
		}

		/// <summary>
		/// Restricts the picker to a single selection. When root is set, it takes the first
		/// computer found under root as TargetComputer; any failure, including no match, is
		/// swallowed and the picker's default target stays. Types absent from the switch leave the
		/// object types unset.
		/// </summary>
		private void SetDOPDSearchScope(DirectoryObjectPickerDialog dialog, SelectionDialogType currentType)
		{
			dialog.AllowedLocations = Locations.All;
			dialog.DefaultLocations = Locations.JoinedDomain;
			dialog.MultiSelect = false;
			if (!string.IsNullOrEmpty(root))
			{
				SearchResult searchResult = null;
				try
				{
					searchResult = new DirectorySearcher(new DirectoryEntry(root), "(objectClass=computer)").FindOne();
					dialog.TargetComputer = searchResult.Properties["distinguishedName"][0].ToString();
				}
				catch
				{
				}
			}
			switch (currentType)
			{
			case SelectionDialogType.User:
				dialog.AllowedObjectTypes = ObjectTypes.Users;
				dialog.DefaultObjectTypes = ObjectTypes.Users;
				break;
			case SelectionDialogType.Group:
				dialog.AllowedObjectTypes = ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
				dialog.DefaultObjectTypes = ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
				break;
			case SelectionDialogType.UsersAndGroups:
				dialog.AllowedObjectTypes = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
				dialog.DefaultObjectTypes = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
				break;
			case SelectionDialogType.Computer:
				dialog.AllowedObjectTypes = ObjectTypes.Computers;
				dialog.DefaultObjectTypes = ObjectTypes.Computers;
				break;
			}
		}

		private void additem_Click(object sender, EventArgs e)
		{
			try
			{
				// OU passes allTypesAllowed false and Container passes true. Service, Server and
				// Computer use the longer overload with resource texts, and Server and Computer
				// share the same texts. SelectOUChild gets listItems itself and works on it while
				// shown modally.
				if (currentType == SelectionDialogType.OU)
				{
					SelectOUChild selectOUChild = new SelectOUChild(listItems, allTypesAllowed: false, root, prodDisplName);
					selectOUChild.Icon = base.Icon;
					selectOUChild.ShowIcon = base.ShowIcon;
					selectOUChild.ShowDialog(this);
					return;
				}
				if (currentType == SelectionDialogType.Container)
				{
					SelectOUChild selectOUChild2 = new SelectOUChild(listItems, allTypesAllowed: true, root, prodDisplName);
					selectOUChild2.Icon = base.Icon;
					selectOUChild2.ShowIcon = base.ShowIcon;
					selectOUChild2.ShowDialog(this);
					return;
				}
				if (currentType == SelectionDialogType.Service)
				{
					SelectOUChild selectOUChild3 = new SelectOUChild(listItems, allTypesAllowed: true, root, LocalizedResources.ResourceText184(), LocalizedResources.ResourceText185(), currentType, prodDisplName);
					selectOUChild3.Icon = base.Icon;
					selectOUChild3.ShowIcon = base.ShowIcon;
					selectOUChild3.ShowDialog(this);
					return;
				}
				if (currentType == SelectionDialogType.Server)
				{
					SelectOUChild selectOUChild4 = new SelectOUChild(listItems, allTypesAllowed: true, root, LocalizedResources.ResourceText180(), LocalizedResources.ResourceText181(), currentType, prodDisplName);
					selectOUChild4.Icon = base.Icon;
					selectOUChild4.ShowIcon = base.ShowIcon;
					selectOUChild4.ShowDialog(this);
					return;
				}
				if (currentType == SelectionDialogType.Computer)
				{
					SelectOUChild selectOUChild5 = new SelectOUChild(listItems, allTypesAllowed: true, root, LocalizedResources.ResourceText180(), LocalizedResources.ResourceText181(), currentType, prodDisplName);
					selectOUChild5.Icon = base.Icon;
					selectOUChild5.ShowIcon = base.ShowIcon;
					selectOUChild5.ShowDialog(this);
					return;
				}
				// User, Group, UsersAndGroups and any other type fall through to the object
				// picker.
				DirectoryObjectPickerDialog directoryObjectPickerDialog = new DirectoryObjectPickerDialog();
				SetDOPDSearchScope(directoryObjectPickerDialog, currentType);
				if (directoryObjectPickerDialog.ShowDialog(this) == DialogResult.OK)
				{
					string text = string.Empty;
					DirectoryObject[] selectedObjects = directoryObjectPickerDialog.SelectedObjects;
					// MultiSelect is false, so only the first picked object is used.
					DirectoryObject directoryObject = selectedObjects[0];
					DirectoryEntry directoryEntry = new DirectoryEntry(directoryObject.Path);
					string[] array = new string[2]
					{
						"distinguishedName",
						"userPrincipalName"
					};
					directoryEntry.RefreshCache(array);
					if (directoryEntry.Properties.Contains(array[0]))
					{
						// Both attributes must be present; otherwise text stays empty and nothing
						// is added.
						if (directoryEntry.Properties.Contains(array[1]))
						{
							string text2 = directoryEntry.Properties[array[1]][0].ToString();
							// Cuts the UPN at its first '/', then turns backslash-comma into a
							// comma and prefixes "(". For example, "abc/def" gives "(abc". With no
							// '/', IndexOf is -1, Remove throws, and the outer catch logs it.
							string text3 = text2.Remove(text2.IndexOf('/'));
							text3 = "(" + text3.Replace("\\,", ",");
							if (!string.IsNullOrEmpty(AD_Utils.GetDomainNetBiosName(text3)))
							{
								// The shown name is the looked-up NetBIOS name, a backslash, then
								// the distinguishedName.
								text = AD_Utils.GetDomainNetBiosName(text3) + "\\" + directoryEntry.Properties[array[0]][0].ToString();
							}
							else
							{
								MessageBox.Show(directoryEntry.Properties[array[1]][0].ToString() + ": the name is not in compliance with the domain NetBIOS name.", LocalizedResources.ResourceText215(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							}
						}
					}
					if (!string.IsNullOrEmpty(text))
					{
						// The duplicate check is exact and case-sensitive; a match shows a warning
						// and returns before the list or Paths changes.
						foreach (ListViewItem item in listItems.Items)
						{
							if (text.Equals(item.Text))
							{
								MessageBox.Show(this, LocalizedResources.ResourceText177(), (!string.IsNullOrEmpty(prodDisplName)) ? prodDisplName : LocalizedResources.ResourceText215(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								return;
							}
						}
						listItems.Items.Add(text);
						Paths.Add(directoryObject.Path);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure in the add flow is traced and the form is re-enabled.
				Trace.TraceError("Exception: " + ex.Message);
				Trace.TraceError("Stack Trace: " + ex.StackTrace);
				base.Enabled = true;
			}
		}

		/// <summary>
		/// Deselects every selected row without removing it.
		/// </summary>
		private void DeleteSelection()
		{
			foreach (int selectedIndex in listItems.SelectedIndices)
			{
				listItems.Items[selectedIndex].Selected = false;
			}
		}

		private void remove_Click(object sender, EventArgs e)
		{
			if (listItems.SelectedItems.Count <= 0)
			{
				return;
			}
			foreach (ListViewItem selectedItem in listItems.SelectedItems)
			{
				listItems.Items.Remove(selectedItem);
			}
			// Selecting and focusing the first remaining row keeps Remove enabled and returns
			// keyboard focus to the list.
			if (listItems.Items.Count > 0)
			{
				listItems.Items[0].Selected = true;
				listItems.FocusedItem = listItems.Items[0];
			}
			listItems.Select();
		}

		private void ok_Click(object sender, EventArgs e)
		{
			// Rebuilds items in ListView order, skipping empty text and repeats. For example, rows
			// "A", "", "A", "B" give ["A", "B"]. Closing relies on the OK button's DialogResult.
			items.Clear();
			foreach (ListViewItem item in listItems.Items)
			{
				if (!(item.Text != string.Empty))
				{
					continue;
				}
				if (!items.Contains(item.Text))
				{
					items.Add(item.Text);
				}
			}
			Close();
		}

		/// <summary>
		/// Replaces backslash, asterisk, both parentheses and NUL with a backslash and two hex
		/// digits, so "a*(b)" becomes "a\2a\28b\29". Null or empty input is returned unchanged.
		/// </summary>
		private static string EscapeLdapFilterValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			StringBuilder stringBuilder = new StringBuilder();
			foreach (char c in value)
			{
				switch (c)
				{
				case '\\':
					stringBuilder.Append("\\5c");
					break;
				case '*':
					stringBuilder.Append("\\2a");
					break;
				case '(':
					stringBuilder.Append("\\28");
					break;
				case ')':
					stringBuilder.Append("\\29");
					break;
				case '\0':
					stringBuilder.Append("\\00");
					break;
				default:
					stringBuilder.Append(c);
					break;
				}
			}
			return stringBuilder.ToString();
		}

		private SecurityIdentifier GetSIDForObject(string UserName)
		{
			SecurityIdentifier result = null;
			// This distinguishedName is read outside the try, so a failure here reaches the
			// caller; the value is used only in the error message.
			DirectoryEntry directoryEntry = new DirectoryEntry();
			string obj = (string)directoryEntry.Properties["distinguishedName"][0];
			try
			{
				string escapedName = EscapeLdapFilterValue(UserName);
				// Matches a person-category user whose distinguishedName or userPrincipalName
				// equals the escaped input.
				string filter = $"(&(objectCategory=Person)(objectClass=user)(|(distinguishedName={escapedName})(userPrincipalName={escapedName})))";
				SearchResult searchResult = new DirectorySearcher(filter).FindOne();
				// A null result or a missing attribute throws inside the try; a count of zero or
				// less is also treated as no match. Each of these ends in the message box and a
				// null return.
				if (int.Parse(searchResult.Properties["numsubordinates"][0].ToString()) <= 0)
				{
					throw new Exception("No results");
				}
				// objectSid is read as binary starting at offset 0.
				result = new SecurityIdentifier((byte[])searchResult.Properties["objectSid"][0], 0);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning("Failed to find SID for Object: " + ex);
				MessageBox.Show(string.Format(LocalizedResources.ResourceText155(), new object[2]
				{
					obj,
					UserName
				}), prodDisplName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			return result;
		}

		/// <summary>
		/// Translates a SID string to an NT account name and strips a trailing "$", so "DOM\PC01$"
		/// becomes "DOM\PC01". Any failure returns the input SID string unchanged.
		/// </summary>
		private string GetNTAccountNameBySID(string SID)
		{
			string result = string.Empty;
			try
			{
				SecurityIdentifier securityIdentifier = new SecurityIdentifier(SID);
				string text = "Getting information about SID: " + securityIdentifier?.ToString();
				Trace.TraceInformation(text);
				NTAccount nTAccount = securityIdentifier.Translate(typeof(NTAccount)) as NTAccount;
				Trace.TraceInformation("Account Name received (main step): " + nTAccount.Value);
				result = nTAccount.Value;
				if (result.EndsWith("$"))
				{
					result = result.Remove(result.Length - 1);
				}
				return result;
			}
			catch (Exception ex)
			{
				Trace.TraceWarning("Failed to get information about SID. Exception: " + ex);
				return SID;
			}
		}

		/// <summary>
		/// The parameter holds file contents, not a name. Lines are split on Environment.NewLine
		/// with empty entries dropped. Because GetSIDForObject returns null on failure, one
		/// unresolved line throws on ToString, and the whole result becomes an empty list.
		/// </summary>
		private IEnumerable<string> ParseSIDFile(string FileName)
		{
			List<string> list;
			string[] array = new string[1]
			{
				Environment.NewLine
			};
			string[] array2 = FileName.Split(array, StringSplitOptions.RemoveEmptyEntries);
			list = new List<string>();
			try
			{
				string[] array3 = array2;
				foreach (string userName in array3)
				{
					SecurityIdentifier sIDForObject = GetSIDForObject(userName);
					list.Add(sIDForObject.ToString());
				}
				return list;
			}
			catch (Exception ex)
			{
				Trace.TraceWarning("Failed to convert File to SID List. Exception: " + ex);
				return new List<string>();
			}
		}

		private void btnImport_Click(object sender, EventArgs e)
		{
			int num = 0;
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Text files(*.txt)|*.txt";
			if (openFileDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			Path.GetFileName(openFileDialog.FileName);
			Path.GetDirectoryName(openFileDialog.FileName);
			using (StreamReader streamReader = new StreamReader(openFileDialog.FileName, Encoding.Default))
			{
				string fileName;
				// Container import checks each trimmed line: it must be empty or contain a dot.
				// The first bad line shows an error and stops, and lines before it stay added. An
				// empty line can be added as a blank row, which ok_Click later skips.
				if (currentType == SelectionDialogType.Container)
				{
					string[] array = File.ReadAllLines(openFileDialog.FileName, Encoding.Default);
					while (num < array.Length)
					{
						string text2 = array[num].Trim();
						if (!string.IsNullOrEmpty(text2) && !text2.Contains("."))
						{
							MessageBox.Show("Wrong import file format.", prodDisplName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
							return;
						}
						bool flag = false;
						foreach (ListViewItem item in listItems.Items)
						{
							if (item.Text.Equals(text2))
							{
								flag = true;
							}
						}
						if (!flag)
						{
							listItems.Items.Add(text2);
						}
						num++;
					}
					return;
				}
				// For other types, the whole file text is resolved to SIDs. Each SID goes into
				// items at once, and its account name goes into the list unless that name is
				// already shown.
				string fileName2 = streamReader.ReadToEnd();
				List<string> list = (List<string>)ParseSIDFile(fileName2);
				fileName = string.Empty;
				foreach (string item2 in list)
				{
					items.Add(item2);
					fileName = GetNTAccountNameBySID(item2);
					bool flag2 = false;
					foreach (ListViewItem item3 in listItems.Items)
					{
						if (item3.Text.Equals(fileName))
						{
							flag2 = true;
						}
					}
					if (!flag2)
					{
						listItems.Items.Add(fileName);
					}
				}
			}
		}

		/// <summary>
		/// Remove is enabled only while at least one row is selected.
		/// </summary>
		private void listItems_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			if (listItems.SelectedIndices.Count > 0)
			{
				remove.Enabled = true;
			}
			else
			{
				remove.Enabled = false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: Import starts hidden, OK and Cancel are the accept and cancel buttons
		/// with matching DialogResults, and the form stays topmost.
		/// </summary>
		private void InitializeComponent()
		{
			ok = new Button();
			cancel = new Button();
			listItems = new ListView();
			columnHeader = new ColumnHeader();
			additem = new Button();
			remove = new Button();
			infoLabel = new Label();
			btnImport = new Button();
			SuspendLayout();
			ok.DialogResult = DialogResult.OK;
			ok.Location = new Point(193, 197);
			ok.Name = "ok";
			ok.Size = new Size(75, 23);
			ok.TabIndex = 4;
			ok.Text = "OK";
			ok.UseVisualStyleBackColor = true;
			ok.Click += new EventHandler(ok_Click);
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Location = new Point(274, 197);
			cancel.Name = "cancel";
			cancel.Size = new Size(75, 23);
			cancel.TabIndex = 5;
			cancel.Text = "Cancel";
			cancel.UseVisualStyleBackColor = true;
			listItems.Columns.AddRange(new ColumnHeader[1]
			{
				columnHeader
			});
			listItems.FullRowSelect = true;
			listItems.GridLines = true;
			listItems.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			listItems.HideSelection = false;
			listItems.Location = new Point(12, 42);
			listItems.Name = "listItems";
			listItems.Size = new Size(256, 149);
			listItems.TabIndex = 1;
			listItems.UseCompatibleStateImageBehavior = false;
			listItems.View = View.Details;
			listItems.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(listItems_ItemSelectionChanged);
			columnHeader.Text = "Name";
			columnHeader.Width = 229;
			additem.Location = new Point(274, 42);
			additem.Name = "additem";
			additem.Size = new Size(75, 23);
			additem.TabIndex = 2;
			additem.Text = "Add...";
			additem.UseVisualStyleBackColor = true;
			additem.Click += new EventHandler(additem_Click);
			remove.Location = new Point(274, 71);
			remove.Name = "remove";
			remove.Size = new Size(75, 23);
			remove.TabIndex = 3;
			remove.Text = "Remove";
			remove.UseVisualStyleBackColor = true;
			remove.Click += new EventHandler(remove_Click);
			infoLabel.Location = new Point(12, 9);
			infoLabel.Name = "infoLabel";
			infoLabel.Size = new Size(337, 30);
			infoLabel.TabIndex = 0;
			infoLabel.Text = "Select Items";
			btnImport.Location = new Point(274, 100);
			btnImport.Name = "btnImport";
			btnImport.Size = new Size(75, 23);
			btnImport.TabIndex = 6;
			btnImport.Text = "Import...";
			btnImport.UseVisualStyleBackColor = true;
			btnImport.Visible = false;
			btnImport.Click += new EventHandler(btnImport_Click);
			base.AcceptButton = ok;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.CancelButton = cancel;
			base.ClientSize = new Size(361, 232);
			base.Controls.Add(btnImport);
			base.Controls.Add(infoLabel);
			base.Controls.Add(remove);
			base.Controls.Add(additem);
			base.Controls.Add(listItems);
			base.Controls.Add(ok);
			base.Controls.Add(cancel);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "OUSelection";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterParent;
			Text = "Select Items";
			base.TopMost = true;
			ResumeLayout(false);
		}
	}
}

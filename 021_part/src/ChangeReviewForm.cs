/*
 * A wizard page that lists the AD changes chosen earlier as a tree of path nodes, object nodes and
 * attribute nodes, each with a tri-state check image. Activating the page rebuilds the tree from
 * the wizard's selected items and groups it through the tree builder. Clicks or the space key tick
 * a node, push that state down to its children and up to its ancestors, and keep counterpart nodes
 * in step. Selecting a node shows either an attribute's old and new values or a message for the
 * whole object. On Next, the ticked objects and attributes are collected and handed to the wizard
 * as excluded items.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.DirectoryServices;
using System.Diagnostics;
using System.Windows.Forms;
using ADCR.RestoreWizard;
using Ellavan.ADA.Common;
using PrivaLio.DataBase.AD;
using ChangeType = PrivaLio.DataBase.ChangeType;
using Ellavan.ADA.Common.Utils;
using Ellavan.ADA.AuditDataModel;
using ADDumperLib;
using PrivaLio;

/// <summary>
/// StateImageIndex serves as a check state throughout: 0 is unticked, 1 is partly ticked, and 2 is
/// ticked.
/// </summary>
sealed public class ChangeReviewForm : ContainerHost
{
	#region Fields
	private Label label2;
	private TreeView tvChanges;
	private Label lbl2;
	private ImageList stateImageList;
	private Label lPropName;
	private Label lValue;
	private Label lOldVal;
	private Label lNewVal;
	private ImageList imageList;
	private Label lValueInfo;
	private Button btnChangedOrgUnitValue;
	private Label lInfo;
	/// <summary>
	/// Set on each activation to the converted root domain name plus the path divider.
	/// SetNodestToTree tests each change path against it.
	/// </summary>
	private string m_Domain = string.Empty;
	private string m_RootDomain = string.Empty;
	private ChangeTreeBuilder m_treeBuilder = new ChangeTreeBuilder();
	/// <summary>
	/// Refilled on every commit; it is cleared first so that pressing Next twice does not add the
	/// same changes twice.
	/// </summary>
	private ADChanges m_adcr = new ADChanges();

	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components = null;
	#endregion

	#region Help Methods

	/// <summary>
	/// Finds or creates the chain of nodes for a change's backslash-separated path and returns the
	/// last node. Only a newly created leaf gets the type and change suffix in its text.
	/// </summary>
	private TreeNode SetNodestToTree(ADChangeElem change)
	{
		string sPath = change.strObjectPath;
		string sChange;
		switch (change.ctChangeType)
		{
			case ChangeType.ctModify:
				{
					sChange = ADCR.Resources.FrmChangedADObjects_NodestToTree_Changed;//"Changed";
					break;
				}
			case ChangeType.ctRemove:
				{
					sChange = ADCR.Resources.FrmChangedADObjects_NodestToTree_Deleted;//"Deleted";
					break;
				}
			case ChangeType.ctAdd:
				{
					sChange = ADCR.Resources.FrmChangedADObjects_NodestToTree_Added;//"Added";
					break;
				}
			default:
				{
					sChange = ADCR.Resources.FrmChangedADObjects_NodestToTree_New;//"New";
					break;
				}
		}
		string sNewObjType = string.Format(ADCR.Resources.FrmChangedADObjects_NodestToTree_Type_X_Change_X,
												change.strObjectType, sChange);

		TreeNodeCollection nodeColl = tvChanges.Nodes;

		TreeNode userNode = null;
		TreeNode objNode = null;

		// If the path does not contain the root domain name, the task's domain components are
		// used. Otherwise the root domain's components are used.
		Match ma = Regex.Match(sPath, Regex.Escape(m_Domain),
							   RegexOptions.IgnoreCase);
		string[] dnComp;
		if (!ma.Success)
		{
			dnComp = GetWizard().GetTaskInfo().DomainName
										 .Split('.');
		}
		else
		{
			dnComp = m_RootDomain.Split('.');
		}
		string domainPath = string.Empty;
		int j;
		// Builds the dc suffix in reversed component order. For example, "corp.example.com"
		// becomes ",dc=com,dc=example,dc=corp".
		for (j = dnComp.Length - 1; j >= 0; j--)
		{
			domainPath += ",dc=" + dnComp[j];
		}

		ma = Regex.Match(sPath, Regex.Escape(m_Domain),
						 RegexOptions.IgnoreCase);
		if (!ma.Success)
		{
			// The exact-case replace is tried first. The regex pass then catches the suffix when
			// it differs only in letter case.
			sPath = sPath.Replace(domainPath,
								  GetWizard().GetTaskInfo().DomainName);
			if (Regex.Match(sPath, Regex.Escape(domainPath),
							RegexOptions.IgnoreCase).Success)
			{
				sPath = Regex.Replace(sPath, Regex.Escape(domainPath),
									  GetWizard().GetTaskInfo().DomainName,
									  RegexOptions.IgnoreCase);
			}
		}
		else
		{
			sPath = Regex.Replace(sPath, Regex.Escape(domainPath), m_RootDomain,
								  RegexOptions.IgnoreCase);

		}

		// Each segment is unescaped after the split, so escaped backslashes inside a name cannot
		// break it apart.
		string[] nodeNames = sPath.Split('\\');

		for (int i = 0; i < nodeNames.Length; i++)
		{
			nodeNames[i] = CharacterEscaper.UnescapeString(nodeNames[i]);
		}

		for (int i = 0; i < nodeNames.Length; i++)
		{
			// Find searches only the current level by node key. When it returns zero or several
			// matches, a new node is added at that level.
			TreeNode[] result = nodeColl.Find(nodeNames[i], false);
			if (result.Length == 1)
			{
				objNode = result[0];
				if (objNode.Parent == null)
				{
					objNode.ImageIndex = 7;
					objNode.SelectedImageIndex = 7;
				}
			}
			else
				objNode = null;

			// if node has been found then set the foolowing search
			// limited by the child of this node
			if (objNode != null)
			{
				nodeColl = objNode.Nodes;
				userNode = objNode;
			}
			// otherwise create new node 
			else
			{
				// Only the final segment is the changed object. Segments before it are plain
				// container nodes with a null Tag, which the selection walk treats as folders.
				if (i == nodeNames.Length - 1)
					userNode = objNode = nodeColl.Add(nodeNames[i], nodeNames[i] + sNewObjType);
				else
					userNode = objNode = nodeColl.Add(nodeNames[i], nodeNames[i]);
				if (objNode.Parent == null)
				{
					objNode.ImageIndex = 7;
					objNode.SelectedImageIndex = 7;
				}
				else
				{
					objNode.ImageIndex = 2;
					objNode.SelectedImageIndex = 2;
				}
				objNode.StateImageIndex = 0;
				objNode.Tag = null;
				nodeColl = objNode.Nodes;
			}

		}
		return userNode;
	}

	/// <summary>
	/// Keeps expanding while a level holds exactly one node. It stops at the first level with zero
	/// or several nodes.
	/// </summary>
	private void ExpandNode(TreeNodeCollection tnc)
	{
		if (tnc.Count == 1)
		{
			tnc[0].Expand();
			ExpandNode(tnc[0].Nodes);
		}
	}

	#endregion

	#region Event Handlers
	/// <summary>
	/// Construct Page
	/// </summary>
	public ChangeReviewForm()
	{
		InitializeComponent();
	}

	private void frmChangedADObjects_SetActive(object sender, CancelEventArgs e)
	{
		try
		{
			Trace.TraceInformation(ADCR.Resources.FrmChangedADObjects_Cancel_Started_ChangedADObjectsPage_Onleave);
			string domainName = GetWizard().GetTaskInfo().DomainName;
			// The converted root name ends with the path divider, so the match in SetNodestToTree
			// only hits whole leading components.
			ADDumperClass.ConvertName(ADChangeSecure.GetRootDomainDNameFromProperty(domainName), ref m_Domain);
			m_Domain = m_Domain + Constants.PATH_DIVIDER;
			m_RootDomain = ADChangeSecure.GetRootDomainCName(domainName);

			// With nothing selected, the included items are replaced by a single unknown-value
			// entry and the wizard aborts without drawing the tree.
			if (GetWizard().GetSelectedItems().Count == 0)
			{
				GetWizard().SetRestoring(true);
				if (GetWizard().GetIncludedItems().Count != 0)
					GetWizard().GetIncludedItems().Clear();
				GetWizard().GetIncludedItems().Add(Strings.ValueUnknownFormat());
				GetWizard().ApplyPageButtons(PageButtons.None);
				GetWizard().NavigateByAction(ErrorKind.Abort);
				return;
			}
			if (tvChanges.Nodes.Count > 0)
				tvChanges.Nodes.Clear();
			lInfo.Visible = false;
			lPropName.Visible = lOldVal.Visible = lValue.Visible = lNewVal.Visible = false;
			foreach (ADChangeElem adcr in GetWizard().GetSelectedItems())
			{
				TreeNode objNode = SetNodestToTree(adcr);
				if (adcr.arrDetails.Count > 0)
				{
					// Children left by an earlier change with the same path are replaced by this
					// change's attributes. Each attribute node carries its detail object in Tag.
					objNode.Nodes.Clear();
					foreach (ADChangeDetails detail in adcr.arrDetails)
					{
						TreeNode astNode = objNode.Nodes.Add(detail.strPropName);
						astNode.StateImageIndex = 0;
						astNode.ImageIndex = 5;
						astNode.SelectedImageIndex = 5;
						astNode.Tag = detail;
					}
				}
				// The icon depends on the object type: user 0, group 4, organisational unit 6, and
				// anything else 1.
				if (adcr.strObjectType == NetworkConstants.TYPE_USER)
				{
					objNode.ImageIndex = 0;
					objNode.SelectedImageIndex = 0;
				}
				else if (adcr.strObjectType == NetworkConstants.TYPE_GROUP)
				{
					objNode.ImageIndex = 4;
					objNode.SelectedImageIndex = 4;
				}
				else if (adcr.strObjectType == NetworkConstants.TYPE_ORGANISATIONUNIT)
				{
					objNode.ImageIndex = 6;
					objNode.SelectedImageIndex = 6;
				}
				else
				{
					objNode.ImageIndex = 1;
					objNode.SelectedImageIndex = 1;
				}
				objNode.StateImageIndex = 0;
				objNode.Tag = adcr;

			}
			ExpandNode(tvChanges.Nodes);
			// The last argument is the Yes text when a backup is selected, the No text when the
			// restore is confirmed, and otherwise the local restore-point time.
			lbl2.Text = string.Format(Strings.WarningDialogMessage(),
				Ellavan.ADA.Common.Shared_Methods.GetDateTimeStringRegional(GetWizard().GetBackupTime().ToLocalTime()),
				GetWizard().IsBackupSelected() ?
				ADCR.Resources.FrmChangedADObjects_Cancel_Yes : GetWizard().IsRestoreConfirmed() ?
				ADCR.Resources.FrmChangedADObjects_Cancel_No :
				Ellavan.ADA.Common.Shared_Methods.GetDateTimeStringRegional(GetWizard().GetRestorePointTime().ToLocalTime()));
			// Grouping runs after every node exists, because the counterparts that NodeWorking
			// later looks up come from this builder.
			m_treeBuilder.BuildGroups(tvChanges.Nodes);
			if (Wizard.HasPendingRestore)
				ApplyStep(PageButtons.BackAndNext);
			else
				ApplyStep(PageButtons.All);

		}
		catch (Exception ex)
		{
			// Any failure is shown to the user, recorded in the included items, and ends the
			// wizard through the abort path.
			Trace.TraceError(ADCR.Resources.FrmChangedADObjects_Cancel_Catch_On_Leaving_ChangedADObjectsPage, new Object[] { ex });
			MessageBox.Show(ex.Message, LocalizedResources.ApplicationName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
			GetWizard().GetIncludedItems().Add(ex.Message);
			GetWizard().ApplyPageButtons(PageButtons.None);
			GetWizard().NavigateByAction(ErrorKind.Abort);
		}
	}

	/// <summary>
	/// Shows either the detail labels or lValueInfo, never both, and enables the details button
	/// only with the labels.
	/// </summary>
	private void ChangedADObjects_SetControlsVisibility(Boolean visibility)
	{
		lOldVal.Visible = lValue.Visible = lNewVal.Visible = lInfo.Visible = visibility;
		lPropName.Visible = visibility;
		lValueInfo.Visible = !visibility;
		btnChangedOrgUnitValue.Enabled = visibility;
	}
	private void tvChanges_AfterSelect(object sender, TreeViewEventArgs e)
	{
		if (e.Node.Tag != null)
		{
			string type = e.Node.Tag.GetType().Name;

			// The node kind is found by comparing the runtime type name with resource strings, not
			// by a type test.
			if (type == ADCR.Resources.SR_ADChangeDetails)
			{
				lInfo.Text = string.Empty;
				ChangedADObjects_SetControlsVisibility(true);
				if (((ADChangeDetails)e.Node.Tag).bMulti)
				{
					lPropName.Text = ADCR.Resources.FrmChangedADObjects_TreeView1_AfterSelect_Group;
					lValue.Text = ADCR.Resources.FrmChangedADObjects_TreeView1_AfterSelect_Member;
				}
				else
				{
					lPropName.Text = ADCR.Resources.FrmChangedADObjects_TreeView1_AfterSelect_Attribute_name;
					lValue.Text = ADCR.Resources.FrmChangedADObjects_TreeView1_AfterSelect_Attribute_value;
				}
				if (((ADChangeDetails)e.Node.Tag).bOldEmpty)
					lOldVal.Text = ADCR.Resources.FrmChangedADObjects_TreeView1_AfterSelect__EMPTY_;
				else
					lOldVal.Text = CharacterEscaper.UnescapeString(((ADChangeDetails)e.Node.Tag).strOldVal);
				if (((ADChangeDetails)e.Node.Tag).bNewEmpty)
					lNewVal.Text = ADCR.Resources.FrmChangedADObjects_TreeView1_AfterSelect__EMPTY_;
				else
					lNewVal.Text = CharacterEscaper.UnescapeString(((ADChangeDetails)e.Node.Tag).strNewVal);
				// For multi-valued attributes, an empty unescaped value is also shown as the EMPTY
				// marker.
				if (((ADChangeDetails)e.Node.Tag).bMulti)
				{
					if (String.IsNullOrEmpty(lOldVal.Text))
						lOldVal.Text = ADCR.Resources.FrmChangedADObjects_TreeView1_AfterSelect__EMPTY_;
					if (String.IsNullOrEmpty(lNewVal.Text))
						lNewVal.Text = ADCR.Resources.FrmChangedADObjects_TreeView1_AfterSelect__EMPTY_;
				}
			}
			else if (ADCR.Resources.SR_ADChangeElem == type)
			{
				// This call hides lInfo, so the next line must show it again afterwards.
				ChangedADObjects_SetControlsVisibility(false);
				lInfo.Visible = true;
				lValueInfo.Visible = false;
				ADChangeElem adche = (ADChangeElem)e.Node.Tag;
				if (ChangeType.ctAdd == adche.ctChangeType)
					lInfo.Text = string.Format(LocalizedResources.NewObjectWillBeAddedFormat(),
						adche.strObjectType) ?? string.Empty;
				else if (ChangeType.ctModify == adche.ctChangeType)
					lInfo.Text = string.Format(LocalizedResources.ObjectWillBeUpdatedFormat(), adche.strObjectType) ?? string.Empty;
				else if (ChangeType.ctRemove == adche.ctChangeType)
					lInfo.Text = LocalizedResources.ObjectWillBeRestored() ?? string.Empty;
				else
					ChangedADObjects_SetControlsVisibility(false);
			}
			else
			{
				ChangedADObjects_SetControlsVisibility(false);
			}
		}
		else
		{
			ChangedADObjects_SetControlsVisibility(false);
		}
	}

	/// <summary>
	/// Walks the top-level nodes. Ticked attribute nodes are added to elem, and folder nodes are
	/// searched with a null elem.
	/// </summary>
	private void SetChangesList(TreeView tv, ADChangeElem elem)
	{
		ADChangeElem elm;
		foreach (TreeNode node in tv.Nodes)
		{
			TreeNode n = node;
			// test if it is detail 
			bool isDetails = n.Tag != null && n.Tag.GetType() == typeof (ADChangeDetails);

			// only details or ADChanges
			if (isDetails)
			{
				if (n.StateImageIndex == 2 && elem != null) // selected
				{
					ADChangeDetails det = (ADChangeDetails) n.Tag;
					elem.arrDetails.Add(det);
				}

				continue;
			}

			if (n.Tag != null && n.Tag.GetType() == typeof (ADChangeElem))
			{
				// An object needs at least a partial tick to have its details recollected. It is
				// added only when fully ticked (2), and a removal with no ticked attributes is
				// left out.
				if (n.StateImageIndex > 0) // selected
				{
					elm = (ADChangeElem) n.Tag;
					elm.arrDetails.Clear();
					SetChangesList(n, elm);

					if (elm.ctChangeType != ChangeType.ctRemove || elm.arrDetails.Count != 0)
					{
						if (n.StateImageIndex == 2)
							m_adcr.changes.Add(elm);
					}
				}
			}
			else
			{
				SetChangesList(n, null);
			}
		}
	}

	/// <summary>
	/// Same walk for nested nodes, with two differences. Every object node has its details cleared
	/// and recollected, and a partial tick (1) is enough to add it.
	/// </summary>
	private void SetChangesList(TreeNode parent, ADChangeElem elem)
	{
		ADChangeElem elm;
		foreach (TreeNode node in parent.Nodes)
		{
			TreeNode n = node;
			// test if it is detail 
			bool isDetails = n.Tag != null && n.Tag.GetType() == typeof (ADChangeDetails);

			// only details or ADChanges
			if (isDetails)
			{
				if (n.StateImageIndex == 2 && elem != null) // selected
				{
					ADChangeDetails det = (ADChangeDetails) n.Tag;
					elem.arrDetails.Add(det);
				}

				continue;
			}

			if (n.Tag != null && n.Tag.GetType() == typeof (ADChangeElem))
			{
				elm = (ADChangeElem) n.Tag;
				elm.arrDetails.Clear();
				SetChangesList(n, elm);

				if (n.StateImageIndex > 0) // selected
				{
					if (elm.ctChangeType != ChangeType.ctRemove || elm.arrDetails.Count != 0)
						m_adcr.changes.Add(elm);
				}
			}
			else
			{
				SetChangesList(n, null);
			}
		}
	}

	/// <summary>
	/// Order matters here: buttons are disabled, the old list is cleared, the tree is walked,
	/// deleted properties are marked, and only then is the result passed to the wizard.
	/// </summary>
	private void frmChangedADObjects_Commit(object sender, CancelWithMessageEventArgs e)
	{
		ApplyStep(PageButtons.None);
		m_adcr.changes.Clear();
		SetChangesList(tvChanges, null);
		ADChangeNormalizer.MarkDeletedProperties(m_adcr);
		GetWizard().SetExcludedItems(m_adcr.changes);
	}

	private void frmChangedADObjects_Back(object sender, CancelWithMessageEventArgs e)
	{
		ApplyStep(PageButtons.None);
		// Cancelling stops the default back action, and the wizard's own navigation is used
		// instead.
		e.Cancel = true;
		GetWizard().NavigateByAction(ErrorKind.Back);
	}

	private void btnChangedOrgUnitValue_Click(object sender, EventArgs e)
	{
		// The dialog gets the captions and values currently shown, so it reflects the last
		// selected attribute node.
		DetailsDialog dlg = new DetailsDialog(lPropName.Text, lValue.Text, lOldVal.Text, lNewVal.Text);
		dlg.Location = new Point(0, 0);
		dlg.ShowDialog(this);
	}
	#endregion

	#region Help Methods
	/// <summary>
	/// Sets the node and all its descendants to 2 or 0. For attribute nodes, the builder's
	/// counterpart gets the same state and its ancestors are recomputed.
	/// </summary>
	private void NodeWorking(TreeNode nParent, bool val)
	{
		if (nParent != null)
		{
			nParent.StateImageIndex = (val) ? 2:0;
			foreach (TreeNode node in nParent.Nodes)
			{
				NodeWorking(node, val);
			}
			TreeNode ps = NodeProperty(nParent);
			if (ps != null)
			{
				ps.StateImageIndex = (val) ? 2 : 0;
				Recursive(ps);
			}
		}
	}

	/// <summary>
	/// Recomputes each ancestor up to the root from its direct children. For example, children in
	/// states 2, 2, 0 give k=2 and j=1, so the parent becomes 1.
	/// </summary>
	private void Recursive(TreeNode nParent)
	{
		if (nParent.Parent != null) 
		{
			int k = 0, j = 0;
			foreach (TreeNode node in nParent.Parent.Nodes)
			{

				if (node.StateImageIndex == 0)
				{
					j++;
				}
				else if (node.StateImageIndex == 2)
				{
					k++;
				}
			}
			// A child in state 1 adds to neither count, so any partial child makes the parent
			// partial too.
			if (k == nParent.Parent.Nodes.Count)
				nParent.Parent.StateImageIndex = 2;
			else if (j == nParent.Parent.Nodes.Count)
				nParent.Parent.StateImageIndex = 0;
			else
				nParent.Parent.StateImageIndex = 1;
			Recursive(nParent.Parent);
		}


	}
	private void tvChanges_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
	{
		Rectangle re = e.Node.Bounds;
		if (e.Button != MouseButtons.Left) return;
		if (e.Clicks != 1) return;
		// Only a single left click in the band 16 to 32 pixels left of the node's text counts.
		// Clicks on the label or its icon just select the node.
		if (e.X > re.Left - 32 && e.X < re.Left - 16)
			stateImageEvent(e.Node);
	}

	/// <summary>
	/// Toggles between ticked and unticked: states 0 and 1 become 2, and 2 becomes 0. A partly
	/// ticked node therefore becomes fully ticked.
	/// </summary>
	private void stateImageEvent(TreeNode nParent)
	{
			if (nParent != null)
			{
				if (nParent.StateImageIndex < 2)
				{
					nParent.StateImageIndex = 2;
				}
				else
					nParent.StateImageIndex = 0;
				NodeWorking(nParent, (nParent.StateImageIndex == 2) ? true : false);
				if (nParent.Tag != null &&
					nParent.Tag.GetType() == typeof (ADChangeElem))
				{
					ADChangeElem element = (ADChangeElem)nParent.Tag;
					// Ancestors are not recomputed for a modified-object node. The space-key
					// handler in InitializeComponent recomputes them in every case.
					if (element.ctChangeType != ChangeType.ctModify)
					{
						Recursive(nParent);
					}
				}
				else
				{
					Recursive(nParent);
				}
			}
	}

	/// <summary>
	/// Returns the builder's counterpart for an attribute node, and null for any other node, so
	/// NodeWorking can skip the sync.
	/// </summary>
	private TreeNode NodeProperty(TreeNode nParent)
	{
		if (nParent.Tag != null && nParent.Tag.GetType() == typeof(ADChangeDetails))
		{
			return m_treeBuilder.FindCounterpartNode(nParent);
		}
		return null;
	}
	#endregion
	#region Windows Form Designer generated code
	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		// components holds the two image lists, so both are disposed here.
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(
			typeof (ChangeReviewForm));
		this.imageList = new System.Windows.Forms.ImageList(this.components);
		this.stateImageList = new System.Windows.Forms.ImageList(this.components);
		this.btnChangedOrgUnitValue = new System.Windows.Forms.Button();
		this.lNewVal = new System.Windows.Forms.Label();
		this.lOldVal = new System.Windows.Forms.Label();
		this.lValue = new System.Windows.Forms.Label();
		this.lPropName = new System.Windows.Forms.Label();
		this.lInfo = new System.Windows.Forms.Label();
		this.lbl2 = new System.Windows.Forms.Label();
		this.tvChanges = new System.Windows.Forms.TreeView();
		this.label2 = new System.Windows.Forms.Label();
		this.lValueInfo = new System.Windows.Forms.Label();
		this.SuspendLayout();
		// 
		// imageList
		// 
		this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
		this.imageList.TransparentColor = System.Drawing.Color.Transparent;
		this.imageList.Images.SetKeyName(0, "");
		this.imageList.Images.SetKeyName(1, "");
		this.imageList.Images.SetKeyName(2, "");
		this.imageList.Images.SetKeyName(3, "");
		this.imageList.Images.SetKeyName(4, "");
		this.imageList.Images.SetKeyName(5, "");
		this.imageList.Images.SetKeyName(6, "");
		this.imageList.Images.SetKeyName(7, "");
		// 
		// stateImageList
		// 
		this.stateImageList.ImageStream =
			((System.Windows.Forms.ImageListStreamer) (resources.GetObject("stateImageList.ImageStream")));
		this.stateImageList.TransparentColor = System.Drawing.Color.Transparent;
		this.stateImageList.Images.SetKeyName(0,
		                                      "(See MS HTML Help)");
		this.stateImageList.Images.SetKeyName(1, "");
		this.stateImageList.Images.SetKeyName(2, "");
		// 
		// btnChangedOrgUnitValue
		// 
		this.btnChangedOrgUnitValue.Anchor =
			((System.Windows.Forms.AnchorStyles)
			 ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.btnChangedOrgUnitValue.Enabled = false;
		this.btnChangedOrgUnitValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F,
		                                                           System.Drawing.FontStyle.Regular,
		                                                           System.Drawing.GraphicsUnit.Point, ((byte) (204)));
		this.btnChangedOrgUnitValue.Location = new System.Drawing.Point(709, 464);
		this.btnChangedOrgUnitValue.Name = "btnChangedOrgUnitValue";
		this.btnChangedOrgUnitValue.Size = new System.Drawing.Size(75, 23);
		this.btnChangedOrgUnitValue.TabIndex = 18;
		this.btnChangedOrgUnitValue.Text = ADCR.Resources.Btn_Changed_OrgUnit_Value;
		this.btnChangedOrgUnitValue.UseVisualStyleBackColor = true;
		this.btnChangedOrgUnitValue.Click += new System.EventHandler(this.btnChangedOrgUnitValue_Click);
		// 
		// lNewVal
		// 
		this.lNewVal.Anchor =
			((System.Windows.Forms.AnchorStyles)
			 (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			   | System.Windows.Forms.AnchorStyles.Right)));
		this.lNewVal.AutoEllipsis = true;
		this.lNewVal.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F,
		                                            System.Drawing.FontStyle.Regular,
		                                            System.Drawing.GraphicsUnit.Point, ((byte) (204)));
		this.lNewVal.Location = new System.Drawing.Point(289, 464);
		this.lNewVal.Name = "lNewVal";
		this.lNewVal.Size = new System.Drawing.Size(375, 15);
		this.lNewVal.TabIndex = 11;
		this.lNewVal.Text = "aaaa";
		// 
		// lOldVal
		// 
		this.lOldVal.Anchor =
			((System.Windows.Forms.AnchorStyles)
			 (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			   | System.Windows.Forms.AnchorStyles.Right)));
		this.lOldVal.AutoEllipsis = true;
		this.lOldVal.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F,
		                                            System.Drawing.FontStyle.Regular,
		                                            System.Drawing.GraphicsUnit.Point, ((byte) (204)));
		this.lOldVal.Location = new System.Drawing.Point(289, 484);
		this.lOldVal.Name = "lOldVal";
		this.lOldVal.Size = new System.Drawing.Size(375, 25);
		this.lOldVal.TabIndex = 9;
		this.lOldVal.Text = "aaaa";
		// 
		// lValue
		// 
		this.lValue.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom |
		                                                            System.Windows.Forms.AnchorStyles.Left)));
		this.lValue.AutoSize = true;
		this.lValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F,
		                                           System.Drawing.FontStyle.Regular,
		                                           System.Drawing.GraphicsUnit.Point, ((byte) (204)));
		this.lValue.Location = new System.Drawing.Point(197, 464);
		this.lValue.Name = "lValue";
		this.lValue.Size = new System.Drawing.Size(81, 15);
		this.lValue.TabIndex = 10;
		this.lValue.Text =  ADCR.Resources.FrmChangedADObjects_InitializeComponent_New_value;
		// 
		// lPropName
		// 
		this.lPropName.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom |
		                                                               System.Windows.Forms.AnchorStyles.Left)));
		this.lPropName.AutoSize = true;
		this.lPropName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F,
		                                              System.Drawing.FontStyle.Regular,
		                                              System.Drawing.GraphicsUnit.Point, ((byte) (204)));
		this.lPropName.Location = new System.Drawing.Point(197, 484);
		this.lPropName.Name = "lPropName";
		this.lPropName.Size = new System.Drawing.Size(72, 15);
		this.lPropName.TabIndex = 8;
		this.lPropName.Text = ADCR.Resources.FrmChangedADObjects_InitializeComponent_Attribute;
		// 
		// lInfo
		// 
		this.lInfo.Anchor =
			((System.Windows.Forms.AnchorStyles)
			 (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			   | System.Windows.Forms.AnchorStyles.Right)));
		this.lInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F,
		                                          System.Drawing.FontStyle.Regular,
		                                          System.Drawing.GraphicsUnit.Point, ((byte) (204)));
		this.lInfo.Location = new System.Drawing.Point(197, 464);
		this.lInfo.Name = "lInfo";
		this.lInfo.Size = new System.Drawing.Size(462, 46);
		this.lInfo.TabIndex = 7;
		this.lInfo.Text = ADCR.Resources.FrmChangedADObjects_InitializeComponent_Select_any_attribute_to_show_its_modified_and_original_value;
		// 
		// lbl2
		// 
		this.lbl2.Anchor =
			((System.Windows.Forms.AnchorStyles)
			 (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			   | System.Windows.Forms.AnchorStyles.Right)));
		this.lbl2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F,
		                                         System.Drawing.FontStyle.Regular,
		                                         System.Drawing.GraphicsUnit.Point, ((byte) (204)));
		this.lbl2.Location = new System.Drawing.Point(197, 76);
		this.lbl2.Name = "lbl2";
		this.lbl2.Size = new System.Drawing.Size(553, 38);
		this.lbl2.TabIndex = 1;
		// 
		// tvChanges
		// 
		this.tvChanges.Anchor =
			((System.Windows.Forms.AnchorStyles)
			 ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			    | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
		this.tvChanges.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F,
		                                              System.Drawing.FontStyle.Regular,
		                                              System.Drawing.GraphicsUnit.Point, ((byte) (204)));
		this.tvChanges.FullRowSelect = true;
		this.tvChanges.ImageIndex = 2;
		this.tvChanges.ImageList = this.imageList;
		this.tvChanges.Location = new System.Drawing.Point(197, 122);
		this.tvChanges.Name = "tvChanges";
		this.tvChanges.PathSeparator = "\\";
		this.tvChanges.SelectedImageIndex = 2;
		this.tvChanges.Size = new System.Drawing.Size(587, 332);
		this.tvChanges.StateImageList = this.stateImageList;
		this.tvChanges.TabIndex = 2;
		this.tvChanges.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvChanges_AfterSelect);
		this.tvChanges.NodeMouseClick +=
			new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvChanges_NodeMouseClick);
		this.tvChanges.KeyPress +=
			new System.Windows.Forms.KeyPressEventHandler(
				delegate(object sender, System.Windows.Forms.KeyPressEventArgs e)
					{
						if (e.KeyChar == ' ' && tvChanges.SelectedNode != null)
						{
							if (tvChanges.SelectedNode.StateImageIndex < 2)
							{
								tvChanges.SelectedNode.StateImageIndex = 2;
							}
							else
								tvChanges.SelectedNode.StateImageIndex = 0;
							NodeWorking(tvChanges.SelectedNode,
							            (tvChanges.SelectedNode.StateImageIndex == 2)
							            	? true
							            	: false);
							Recursive(tvChanges.SelectedNode);
							e.Handled = true;
						}
						else
							e.Handled = false;
					});
		// 
		// label2
		// 
		this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular,
		                                           System.Drawing.GraphicsUnit.Point, ((byte) (204)));
		this.label2.Location = new System.Drawing.Point(197, 35);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(302, 48);
		this.label2.TabIndex = 0;
		this.label2.Text = ADCR.Resources.FrmChangedADObjects_InitializeComponent_Changed_Active_Directory_objects;
		// 
		// lValueInfo
		// 
		this.lValueInfo.Anchor =
			((System.Windows.Forms.AnchorStyles)
			 (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			   | System.Windows.Forms.AnchorStyles.Right)));
		this.lValueInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F,
		                                               System.Drawing.FontStyle.Regular,
		                                               System.Drawing.GraphicsUnit.Point, ((byte) (204)));
		this.lValueInfo.Location = new System.Drawing.Point(197, 464);
		this.lValueInfo.Name = "lValueInfo";
		this.lValueInfo.Size = new System.Drawing.Size(462, 30);
		this.lValueInfo.TabIndex = 17;
		this.lValueInfo.Text = ADCR.Resources.info_label_new_val_info;
		// 
		// ChangeReviewForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.BackColor = System.Drawing.SystemColors.Control;
		this.Controls.Add(this.btnChangedOrgUnitValue);
		this.Controls.Add(this.lNewVal);
		this.Controls.Add(this.lOldVal);
		this.Controls.Add(this.lValue);
		this.Controls.Add(this.lPropName);
		this.Controls.Add(this.lInfo);
		this.Controls.Add(this.lbl2);
		this.Controls.Add(this.tvChanges);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.lValueInfo);
		this.Name = "frmChangedADObjects";
		this.Size = new System.Drawing.Size(784, 509);
		this.AddSetActive(new System.ComponentModel.CancelEventHandler(this.frmChangedADObjects_SetActive));
		this.AddNext(new ValueChangedHandler(this.frmChangedADObjects_Commit));
		this.AddBack(new ValueChangedHandler(this.frmChangedADObjects_Back));
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	#endregion
}

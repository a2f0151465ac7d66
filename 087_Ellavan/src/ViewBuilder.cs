/// <summary>
/// Builds one to three TreeNode rows from sData. It always adds an AttributesChanged node carrying
/// one extracted value, or the whole sData when that value is empty. It adds a permissions node
/// carrying OwnerSID when NewType is exactly "NTFS", compared case-sensitively. It adds a size node
/// for "Oid" when present, which carries the same attribute text.
/// </summary>
sealed class ViewBuilder : IRowQuery
	{
		public System.Collections.Generic.List<TreeNode> QueryRows(string sDOMAIN, string sFS, string sData)
		{
			System.Collections.Generic.List<TreeNode> arrResults = new System.Collections.Generic.List<TreeNode>();
			string sFilePath = TextUtilities.ExtractValue(sData, ResourceStrings2.GetString(-49772424));

			if (string.IsNullOrEmpty(sFilePath))
				sFilePath = sData;
			arrResults.Add(new TreeNode("What\\AttributesChanged", sDOMAIN + ResourceStrings2.GetString(-49772458), "AttributesChanged", "File Server", "New Attributes", sFilePath));
			if (TextUtilities.ExtractValue(sData, "NewType").Equals("NTFS"))
				{
				string sOwnerSID = TextUtilities.ExtractValue(sData, "OwnerSID");
				arrResults.Add(new TreeNode(ResourceStrings2.GetString(-49770634), sDOMAIN + ResourceStrings2.GetString(-49770671), "AttributesChanged", "File Server NTFS Permissions Removed", "Original Attributes", sOwnerSID));
				}
			string sFilePath2 = TextUtilities.ExtractValue(sData, "Oid");
			if (!string.IsNullOrEmpty(sFilePath2))
				{
				arrResults.Add(new TreeNode("Source\\" + sFilePath2 + "\\Size", sDOMAIN + "\\" + sFilePath2, sFilePath2, "File Server", "New Attributes", sFilePath));
				}
			return arrResults;
		}
	}

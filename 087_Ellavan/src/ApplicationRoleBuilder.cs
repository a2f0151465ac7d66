/// <summary>
/// Maps sData to a list of TreeNode rows. When no file path can be extracted, it returns only an
/// AttributesChanged node carrying the value of one extracted key. Otherwise it returns a "File
/// Content Size" node keyed by that path and an AttributesChanged node with the same value. When an
/// "Oid" value is present, it also adds a size-keyed node for that value, so the list holds one to
/// three nodes.
/// </summary>
sealed class ApplicationRoleBuilder : IRowQuery
	{
		public System.Collections.Generic.List<TreeNode> QueryRows(string sDOMAIN, string sFS, string sData)
		{
			System.Collections.Generic.List<TreeNode> arrResults = new System.Collections.Generic.List<TreeNode>();
			string sNewAttributes = TextUtilities.ExtractValue(sData, ResourceStrings2.GetString(-49772424));
			string sOriginalPath = TextUtilities.ExtractValue(sData, "Oid");
			string strFilePath = TextUtilities.ExtractValue(sData, ResourceStrings2.GetString(-49770929));

			if (string.IsNullOrEmpty(strFilePath))
				arrResults.Add(new TreeNode("What\\AttributesChanged", sDOMAIN + ResourceStrings2.GetString(-49772458), "AttributesChanged", "File Server", "New Attributes", sNewAttributes));
			else
				{
				arrResults.Add(new TreeNode("Source\\" + strFilePath + "\\Size", sDOMAIN + "\\" + strFilePath, strFilePath, "File Server", "File Content Size"));
				arrResults.Add(new TreeNode("What\\AttributesChanged", sDOMAIN + ResourceStrings2.GetString(-49772458), "AttributesChanged", "File Server", "Original Attributes", sNewAttributes));

				if (!string.IsNullOrEmpty(sOriginalPath))
					arrResults.Add(new TreeNode("Source\\" + sOriginalPath + "\\Size", sDOMAIN + "\\" + sOriginalPath, sOriginalPath, "File Server", "Original Attributes", sNewAttributes));
				}
			return arrResults;
		}
	}

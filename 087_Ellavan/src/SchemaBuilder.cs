/// <summary>
/// Builds at most one TreeNode row from sData, with its kind chosen by one extracted value.
/// "FileFolder" and "NTFSFolder", matched ignoring case, each give a removed node for a folder path
/// read from another key. Any other kind gives a node for sFS alone, unless sData contains "REMOTE"
/// in any letter case, in which case the list is empty. Every node carries strFilePath, which joins
/// two extracted values behind the two characters @".
/// </summary>
sealed class SchemaBuilder : IRowQuery
	{
		public System.Collections.Generic.List<TreeNode> QueryRows(string sDOMAIN, string sFS, string sData)
		{
			System.Collections.Generic.List<TreeNode> arrResults = new System.Collections.Generic.List<TreeNode>();
			string strFilePath = "@\"" + TextUtilities.ExtractValue(sData, ResourceStrings2.GetString(-49772216)) + ResourceStrings2.GetString(-49800377) + TextUtilities.ExtractValue(sData, ResourceStrings2.GetString(-49772194));
			string sFSObject = TextUtilities.ExtractValue(sData, ResourceStrings2.GetString(-49772241));
			string strFilePath3 = TextUtilities.ExtractValue(sData, ResourceStrings2.GetString(-49772229));
			if (sFSObject.Equals("FileFolder", System.StringComparison.OrdinalIgnoreCase))
				{
				arrResults.Add(new TreeNode("FS\\" + sFS + ResourceStrings2.GetString(-49772264) + strFilePath3 + "\\Size", sDOMAIN + ResourceStrings2.GetString(-49780101) + sFS + ResourceStrings2.GetString(-49772053) + strFilePath3 + ResourceStrings2.GetString(-49802220), strFilePath3, "File Server File Removed", "New Attributes", strFilePath));
				}
			else if (sFSObject.Equals("NTFSFolder", System.StringComparison.OrdinalIgnoreCase))
				{
				arrResults.Add(new TreeNode("FS\\" + sFS + ResourceStrings2.GetString(-49772114) + strFilePath3 + "\\Size", sDOMAIN + ResourceStrings2.GetString(-49780101) + sFS + ResourceStrings2.GetString(-49778798) + strFilePath3, strFilePath3, "Folder Removed", "New Attributes", strFilePath));
				}
			else if (!sData.ToUpper().Contains("REMOTE"))
				{
				arrResults.Add(new TreeNode("FS\\" + sFS + "\\Size", sDOMAIN + ResourceStrings2.GetString(-49780101) + sFS, sFS, ResourceStrings2.GetString(-49782362), "New Attributes", strFilePath));
				}
			return arrResults;
		}
	}

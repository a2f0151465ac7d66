/// <summary>
/// Returns one "File Content Size" node for the "Oid" value in sData, keyed under
/// "Source\&lt;Oid&gt;\Size" and joined to the domain.
/// </summary>
sealed class UserBuilder : IRowQuery
	{
		public System.Collections.Generic.List<TreeNode> QueryRows(string sDOMAIN, string sFS, string sData)
		{
			string sFilePath;
			System.Collections.Generic.List<TreeNode> arrResults = new System.Collections.Generic.List<TreeNode>();
			string sFileOID = TextUtilities.ExtractValue(sData, "Oid");

			sFilePath = sFileOID;

			arrResults.Add(new TreeNode("Source\\" + sFilePath + "\\Size", sDOMAIN + "\\" + sFilePath, sFilePath, "File Server", "File Content Size"));
			return arrResults;
		}
	}

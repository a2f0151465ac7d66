/*
 * Models one membership link between a group and an account. Both object path strings are built
 * once in the constructor and returned later by ToString and ToEscapedString.
 */
namespace SCMLib.DataCollecting
{
	public class Win32_GroupUser : Win32_Class
	{
		public const string ClassName = "Win32_GroupUser";

		private Win32_Group groupComponent;
		private Win32_Account partComponent;
		private string repr;
		private string escapedRepr;

		public Win32_GroupUser( Win32_Group groupComponent, Win32_Account partComponent, string servername )
		{
			this.groupComponent = groupComponent;
			this.partComponent = partComponent;
			// With server "SRV", group text "G" and member text "A", this gives
			// \\SRV\root\cimv2:Win32_GroupUser.GroupComponent="G",PartComponent="A".
			this.repr = string.Format("\\\\{0}\\root\\cimv2:Win32_GroupUser.GroupComponent=\"{1}\",PartComponent=\"{2}\"",
				servername,
				this.groupComponent.ToString(),
				this.partComponent.ToString());
			// Same layout, but each component's text is first passed through EscapeString with a
			// backslash.
			this.escapedRepr = string.Format("\\\\{0}\\root\\cimv2:Win32_GroupUser.GroupComponent=\"{1}\",PartComponent=\"{2}\"",
				servername,
				PrivaLio.AD_Utils.EscapeString( this.groupComponent.ToString(), @"\" ),
				PrivaLio.AD_Utils.EscapeString( this.partComponent.ToString(), @"\" ) );
			this.values[ "GroupComponent" ] = GroupComponent;
			this.values[ "PartComponent" ] = PartComponent;
		}

		public Win32_Group GroupComponent
		{
			get {
				return this.groupComponent;
			}
		}

		public Win32_Account PartComponent
		{
			get {
				return this.partComponent;
			}
		}

		public override string ToString()
		{
			return repr;
		}

		public override string ToEscapedString()
		{
			return escapedRepr;
		}
	}
}

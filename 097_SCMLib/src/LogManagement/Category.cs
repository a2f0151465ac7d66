namespace SCMLib.LogManagement
{
	/// <summary>
	/// Contains the categories of log messages for the application.
	/// </summary>
	public enum Category
	{
		#region Categories

		/// <summary>
		/// General takes the implicit value 1.
		/// </summary>
		None=0,
		General

		#endregion
	}
}

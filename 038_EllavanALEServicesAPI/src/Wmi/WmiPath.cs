/*
 * String constants Cimv2 and Default, matching the wmiPath parameter of the IWmiManager.Query
 * overloads.
 */
namespace Ellavan.ALE.Services.API.Wmi
{
	public static class WmiPath
	{
		#region Public Fields and Constants

		public const string Cimv2 = "Cimv2";

		public const string Default = "Default";

		#endregion
	}
}

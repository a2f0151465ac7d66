/*
 * Declares NoUserSessionId as -1; being a const, its value is compiled into every assembly that
 * reads it.
 */
namespace Ellavan.ALE.Services.API
{
	public static class Constants
	{
		#region Public Fields and Constants

		public const int NoUserSessionId = -1;

		#endregion
	}
}

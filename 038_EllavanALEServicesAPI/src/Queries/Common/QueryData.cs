namespace Ellavan.ALE.Services.API.Queries.Common
{
	/// <summary>
	/// A query string and the argument it runs with, sent together to a remote reader.
	/// </summary>
	/// <typeparam name="TArg">A type of the argument.</typeparam>
	public class QueryData<TArg>
	{
		#region Public Properties

		public TArg Data { get; set; }

		public string Query { get; set; }

		#endregion
	}
}

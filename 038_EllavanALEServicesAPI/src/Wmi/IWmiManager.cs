/*
 * Builds string-capable WMI queries for a namespace path and class on a computer, addressed either
 * as a Computer or by name string, with credentials. One overload also takes an
 * AuthenticationLevel. Results are IQueryObject rows, matching the attribute's item type.
 */
namespace Ellavan.ALE.Services.API.Wmi
{
	using DomainModel.Network;
	using DomainModel.Security;
	using Queries;
	using Queries.Common;

	[QueryFactory(typeof(IQueryObject))]
	public interface IWmiManager
	{
		#region Public Methods and Operators

		IStringQuery<IQueryObject> Query(
			Computer computer, Credentials credentials, string wmiPath, string wmiClass);

		IStringQuery<IQueryObject> Query(
			string computer, Credentials credentials, string wmiPath, string wmiClass);

		IStringQuery<IQueryObject> Query(
			Computer computer,
			Credentials credentials,
			string wmiPath,
			string wmiClass,
			AuthenticationLevel level);

		#endregion
	}
}

/*
 * Exposes PowerShell-style queries against a computer with credentials, either a named command
 * with string parameters or a whole script text. Both return queries of IQueryObject rows, read by
 * property name, and the attribute names IQueryObject as the item type.
 */
using System.Collections.Generic;
using Ellavan.ALE.Services.API.Network;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;

namespace Ellavan.ALE.Services.API.PowerShell
{
	using DomainModel.Network;
	using DomainModel.Security;
	
	[QueryFactory(typeof(IQueryObject))]
	public interface IPsManager
	{
		#region Public Methods and Operators

		IQuery<IQueryObject> QueryCommand(
			Computer computer, Credentials credentials, string command, IReadOnlyDictionary<string, string> parameters);

		IQuery<IQueryObject> QueryScript(Computer computer, Credentials credentials, string script);

		#endregion
	}
}

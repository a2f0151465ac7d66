/*
 * Per-computer access point exposing audit policy, time zone, OS drive, user session id and a
 * component provider, plus QueryItems for typed queries; its QueryFactory attribute carries no
 * item type.
 */
using Ellavan.ALE.Services.API.Queries.Common;

namespace Ellavan.ALE.Services.API.Network
{
	using System;
	using DomainModel.Examining;
	using DomainModel.Network;
	using Queries;
	using Remoting;

	[QueryFactory]
	public interface IComputerManager
	{
		#region Public Properties

		IAuditPolicy AuditPolicy { get; }

		TimeZoneInfo TimeZone { get; }

		string OSDrive { get; }

		int UserSessionId { get; }

		IComponentProvider ComponentProvider { get; }

		#endregion

		#region Public Methods and Operators

		IQuery<TItem> QueryItems<TItem>();

		#endregion
	}
}

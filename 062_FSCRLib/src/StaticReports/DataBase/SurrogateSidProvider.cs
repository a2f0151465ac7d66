/*
 * Issues random SIDs that no known account owns and that this instance has not handed out before.
 * NextSurrogate keeps building candidates from a format string and random.Next() until one passes
 * both the account table check and the issued-set check.
 */
using FSCRLib.Streams.Util;
using System;
using System.Globalization;
using System.Security.Principal;

namespace FSCRLib.StaticReports.DataBase
{
	internal class SurrogateSidProvider : ISurrogateSidProvider
	{
		private AccountTable accountTable;

		private HashSet20<SecurityIdentifier> issuedSids = new HashSet20<SecurityIdentifier>();

		private Random random = new Random();

		public SurrogateSidProvider(AccountTable accounts)
		{
			accountTable = accounts;
		}

		public SecurityIdentifier NextSurrogate()
		{
			SecurityIdentifier sid;
			while (true)
			{
				sid = new SecurityIdentifier(string.Format(CultureInfo.InvariantCulture, v.mv(912314447), random.Next()));
				if (accountTable.GetBySid(sid, new SecurityIdentifier(WellKnownSidType.NullSid, null)) == null)
				{
					if (!issuedSids.Contains(sid))
					{
						break;
					}
				}
			}
			// Recording the SID stops later calls on this instance from returning it again, even
			// while it is still absent from the account table.
			issuedSids.Put(sid);
			return sid;
		}
	}
}

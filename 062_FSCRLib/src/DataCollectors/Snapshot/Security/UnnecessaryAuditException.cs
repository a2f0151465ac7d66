/*
 * Reports unnecessary audit through a resource message built from inherited MissingAudit and
 * ObjectPath.
 */
namespace FSCRLib.DataCollectors.Snapshot.Security
{
	internal class UnnecessaryAuditException : IncorrectAuditException
	{
		public override string Message
		{
			get
			{
				return string.Format(FSCRLib.Properties.Resources.UnnecessaryAuditWarning, MissingAudit, ObjectPath);
			}
		}
	}
}

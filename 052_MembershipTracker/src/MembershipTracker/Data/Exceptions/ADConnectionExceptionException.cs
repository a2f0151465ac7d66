/*
 * Wraps a failure to reach a directory path. The message passed to the base is null, so Message
 * falls back to the framework default, and the path is kept in Data.
 */
using System;
using System.DirectoryServices;

namespace MembershipTracker.Data.Exceptions
{
    [Serializable]
    public class ADConnectionExceptionException: Exception
    {
        public const string AdConnectionPathKey = "AD_CONNECTION_PATH";

        public ADConnectionExceptionException(string connectionPath, Exception innerException)
            : base(null, innerException)
        {
            Data[AdConnectionPathKey] = connectionPath;
        }
    }

}

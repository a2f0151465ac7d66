using System;

namespace EllaVan.CommonHelper
{
    /// <summary>
    /// Base of the user name parsers: Parse rejects an empty name and hands the rest to OnParse,
    /// which fills UserName and Domain.
    /// </summary>
    public abstract class UserNameParser
    {
        public string UserName { get; protected set; }

        public string Domain { get; protected set; }

        public void Parse(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                throw new UserNameParseException("User name is empty.");

            OnParse(userName);
        }

        protected abstract void OnParse(string userName);

        /// <summary>
        /// Splits a UPN name at its first '@', any other name at its first '\'; both parts must
        /// be non-empty. The parts come back in the order they stand in the name.
        /// </summary>
        protected static string[] InternalParse(string userName)
        {
            char separator = UpnUserNameParser.HasUpnFormat(userName) ? '@' : '\\';
            string[] parts = userName.Split(new[] { separator }, 2);
            if (parts.Length != 2 || parts[0].Length == 0 || parts[1].Length == 0)
                throw new UserNameParseException(string.Format("User name '{0}' is not in the form name{1}name.", userName, separator));

            return parts;
        }
    }
}
